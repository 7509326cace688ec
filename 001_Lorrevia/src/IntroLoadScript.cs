/*
 * When the intro finishes, optionally transitions to an audio mixer snapshot over one second and
 * starts loading SceneName asynchronously. The new scene activates as soon as loading completes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class IntroLoadScript : MonoBehaviour {
    public string SceneName;

    public AudioMixerSnapshot AudioSnapshot;

	public void OnIntroFinished()
    {
        if (AudioSnapshot != null)
        {
            AudioSnapshot.TransitionTo(1.0f);
        }
        StartCoroutine(LoadScene(SceneName));
    }

    IEnumerator LoadScene(string name)
    {
        AsyncOperation op = SceneManager.LoadSceneAsync(name);
        op.allowSceneActivation = true; // Could make this false and hack some road blocks
        yield return op;
    }

}
