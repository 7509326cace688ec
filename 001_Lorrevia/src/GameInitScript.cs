/*
 * Boot-scene watcher. Each frame, once global config is loaded and every open scene has finished
 * loading, it loads NextScene. If initialization failed, it shows the error panel with localized
 * messages and the exception text, then disables itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

internal class GameInitScript : MonoBehaviour
{
	public string NextScene;

	public GameObject ErrorObject;
	public TextMeshProUGUI Text;

	private void Update()
	{
		if (Config.GlobalConfig.Instance.ConfigLoaded)
		{
			bool allScenesLoaded = true;
			
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				if (!SceneManager.GetSceneAt(i).isLoaded)
				{
					allScenesLoaded = false;
					break;
				}
			}

			if (allScenesLoaded)
			{
				SceneManager.LoadScene(NextScene);
			}
		}
		if (GameInit.Instance.InitializationError)
		{
			ErrorObject.SetActive(true);
			enabled = false;
			Text.text = "<b>" + Localization.Get("InitializationError", true) + "</b>\n\n";
			Text.text += Localization.Get("InitializationErrorSteamWindows", true) + "\n\n";
			Text.text += GameInit.Instance.InitializationException;
		}
	}
}
