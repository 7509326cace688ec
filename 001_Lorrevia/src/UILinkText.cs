/*
 * Opens the link ID of the TextMeshPro link under the mouse when the text is clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class UILinkText : MonoBehaviour, IPointerClickHandler
{
	TextMeshProUGUI textMeshPro;
	Canvas canvas;
	Camera camera;

	void Start()
	{
		textMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
		canvas = gameObject.GetComponentInParent<Canvas>();
		// Overlay canvases need a null camera for the hit test. Other canvases use their world
		// camera.
		if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
		{ camera = null; }
		else
		{ camera = canvas.worldCamera; }
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		int linkIndex = TMP_TextUtilities.FindIntersectingLink(textMeshPro, Input.mousePosition, camera);

		// A result of -1 means no link was hit.
		if (linkIndex != -1)
		{
			TMP_LinkInfo linkInfo = textMeshPro.textInfo.linkInfo[linkIndex];
			Application.OpenURL(linkInfo.GetLinkID());
		}
	}
}
