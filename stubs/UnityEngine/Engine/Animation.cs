// Stand-in for Unity's animation types: Animator keeps its parameters by name hash (StringToHash is a real
// CRC-32 of the name); controllers and clips are plain holders; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public class AnimationClip : Object
    {
        // no clip data: a placeholder clip lasts 0 s
        public float length { get; internal set; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal AnimationClip[] clips = new AnimationClip[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<AnimationClip, AnimationClip> overrides = new Dictionary<AnimationClip, AnimationClip>();

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            if (controller != null) clips = (AnimationClip[])controller.clips.Clone();
        }

        public int overridesCount => clips.Length;

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (AnimationClip clip in clips)
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(clip, this.overrides.TryGetValue(clip, out AnimationClip o) ? o : null));
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var pair in overrides)
                if (pair.Key != null) this.overrides[pair.Key] = pair.Value;
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        private readonly HashSet<int> triggers = new HashSet<int>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetFloat(int id, float value) { parameters[id] = value; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public float GetFloat(int id) => parameters.TryGetValue(id, out object v) && v is float f ? f : 0f;

        public void SetInteger(int id, int value) { parameters[id] = value; }
        public int GetInteger(int id) => parameters.TryGetValue(id, out object v) && v is int i ? i : 0;

        public void SetBool(int id, bool value) { parameters[id] = value; }

        public void SetTrigger(int id) { triggers.Add(id); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void ResetTrigger(string name) { triggers.Remove(StringToHash(name)); }

        /// <summary>
        /// Empty here, so no state advances, whereas Unity's Animator.Update steps the animator by
        /// deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }

        public void Rebind()
        {
            parameters.Clear();
            triggers.Clear();
        }
    }

    public sealed class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }

        /// <summary>
        /// Only reports whether a clip is set and plays nothing, unlike Unity.
        /// </summary>
        public bool Play() => clip != null;

        public bool Play(PlayMode mode) => Play();
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
}
