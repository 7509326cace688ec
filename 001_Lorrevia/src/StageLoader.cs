using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StageLoader : MilkPanel {

	public enum Sections {
		MainMenu,
		Stage
	}

	public static Sections LoadSection = 0;

	public override void Start() {
		base.Start();
		StartCoroutine(LoadStage());
	}

	/// <summary>
	/// Loads and unloads scenes based on the desired mode. This coroutine also doubles as a scene loader for the main menu.
	/// </summary>
	/// <returns>The stage.</returns>
	private IEnumerator LoadStage() {

		// Audio fade
		if(JukeboxScript.Instance != null) {
			var mixer = JukeboxScript.MainMixer;
			if(mixer != null) {
				var snapshot = mixer.FindSnapshot("Fade");
				if(snapshot != null) {
					snapshot.TransitionTo(1f);
				}
			}
		}

		// Give the loading screen time to appear so the jukebox doesn't briefly play a song.
		yield return new WaitForSecondsRealtime(0.5f);

		switch(LoadSection) {
			case Sections.Stage: {
					Scene mainMenu = SceneManager.GetActiveScene();
					Camera mainMenuCamera = Camera.main;
					// The stage scene is loaded on top of the menu, which stays loaded until the
					// stage reports it has finished.
					yield return SceneManager.LoadSceneAsync("Stage", LoadSceneMode.Additive);
					// Assumes the scene just loaded is the last one in the scene list.
					SceneManager.SetActiveScene(SceneManager.GetSceneAt(SceneManager.sceneCount - 1));

					// The event system would otherwise be duplicated across scenes.
					UnityEngine.EventSystems.EventSystem.current.enabled = false;

					// The menu camera keeps rendering until the stage is ready, which avoids a
					// blank frame.
					while (!StageScript.Instance.Loaded) {
						yield return new WaitForEndOfFrame();
					}
					if (mainMenuCamera != null)
						mainMenuCamera.enabled = false;
					yield return SceneManager.UnloadSceneAsync(mainMenu);
					break;
				}
			case Sections.MainMenu: {
					// A single-mode load replaces every open scene, stage included.
					SceneManager.LoadScene("MainMenu", LoadSceneMode.Single);
					break;
				}
		}
	}

}
