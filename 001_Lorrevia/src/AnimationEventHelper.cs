using UnityEngine;
using System;

using Random = UnityEngine.Random;
using Lorrevia.Utils;

public class AnimationEventHelper : MonoBehaviour
{
    [Serializable]
    public class EventGameObject
    {
        public string EventId;
        public ParticleSystem Particles;
        public AudioSource AudioSource;
        public ClipGroup ClipGroup;

        /// <summary>
        /// With no AudioSource, the clip group plays through the scene helper instead; with one,
        /// the group uses it, or the source plays its own clip.
        /// </summary>
        public void Play()
        {
            if (Particles != null) Particles.Play();

            if (AudioSource != null)
            {
                if (ClipGroup != null) ClipGroup.Play(AudioSource);
                else AudioSource.Play();
            }
            else SceneUtils.PlaySound(ClipGroup);
        }

        /// <summary>
        /// Stop only touches particles and the local AudioSource; a sound started through the scene
        /// helper keeps playing.
        /// </summary>
        public void Stop()
        {
            if (Particles != null) Particles.Stop();
            if (AudioSource != null) AudioSource.Stop();
        }
    }

    public EventGameObject[] EventList;

    public void PlayEvent(string eventId) { setEvent(eventId, true); }
    public void StopEvent(string eventId) { setEvent(eventId, false); }

    /// <summary>
    /// Returns the first entry whose id matches, or null when the list is empty or nothing matches.
    /// Duplicate ids after the first are never reached.
    /// </summary>
    EventGameObject findEvent(string eventId)
    {
        if (EventList == null || EventList.Length <= 0) return null;
        for (int i = 0; i < EventList.Length; i++)
        {
            if (EventList[i].EventId == eventId) return EventList[i];
        }
        return null;
    }

    void setEvent(string eventId, bool enable)
    {
        EventGameObject egb = findEvent(eventId);
        if (egb != null)
        {
            if (enable) egb.Play();
            else egb.Stop();
        }
    }
}
