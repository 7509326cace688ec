using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using Lorrevia.Utils;
using static Lorrevia.Game.PlatformInterface;

/// <summary>
/// Panel Manager
/// Loads and destroys panels, and manages them through a stack.
/// Panels are loaded through Resources folder. So make sure to use the same PanelPrefab Names!
/// </summary>

[AddComponentMenu("UI/Contoso/PanelManager")]
public class PanelManager : MonoBehaviour
{
	// Canvas component, from a child. Used to add the panels into it.
	private Canvas canvas;
	/// <summary>
	/// Panels are parented under this canvas, taken from the first child Canvas.
	/// </summary>
	public Canvas Canvas { get { return canvas; } }

	private Camera UICam;
	public Camera UICamera { get { return UICam; } }
 
	// Path used to load the dialogs.
	public const string DefaultDialog = "UI/Menu/Dialog";
	public const string DefaultInputDialog = "UI/Menu/DialogInput";
	public const string DefaultTextInputDialog = "UI/Menu/DialogTextInput";

	// Singleton
	private static PanelManager sInstance;
	public static PanelManager Instance { get { return sInstance; } }

	// Default Time
	private const float DefaultFadeTime = 1.0f;

	// The panel stack containing every open panel.
	// Contains every open panel.
	private List<MilkPanel> panelStack;
	/// <summary>
	/// Raised with the new top panel on push and pop, and with null when a pop empties the stack.
	/// </summary>
	public event Action<MilkPanel> OnPanelChange;
	public int PanelCount { get { return panelStack.Count; } }

    //Getter for the top panel(the panel shown in the right now)
    public MilkPanel CurrentPanel {
        get {
            if (panelStack.Count == 0)
                return null;
            return panelStack[panelStack.Count - 1];
        }
    }

    public string StartPanel;

    RectTransform worldUI;
    
	void Start()
	{
		// Runs in Start so the canvas found in Awake exists before the first push.
		if (StartPanel != null && StartPanel.Length > 0)
            Push(StartPanel);
	}

	void Awake()
	{
		sInstance = this;
		
		// 5 is only the initial capacity; the stack grows past it.
		panelStack = new List<MilkPanel>(5); // Cap

		canvas = GetComponentInChildren<Canvas>();
        UICam = SceneUtils.GetComponentInChildren<Camera>(gameObject, false);

        setWorldUI();
	}

	void OnDestroy()
	{
		if (sInstance == this)
			sInstance = null;
    }

	/// <summary>
	/// Creates game object from resources using the prefab name given 
	/// and assigns this object to the gameobject.
	/// </summary>
	/// <param name="panelPrefabName"></param>
	public GameObject Switch(string panelPrefabName, bool clearStack = true)
	{
		GameObject panel = Resources.Load<GameObject>(panelPrefabName);
		if (panel == null)
		{
			Debug.LogWarning("Panel not found: " + panelPrefabName);
			return null;
		}
		// Instantiated under this transform; Push then moves it onto the canvas.
		panel = GameObject.Instantiate(panel, this.transform);
        panel.name = panelPrefabName;

		Switch(panel, clearStack);

		return panel;
	}

	/// <summary>
	/// Switch with a panel that has already been instanciated.
	/// Instanciation has to be handled manually
	/// </summary>
	/// <param name="panel"></param>
	/// <param name="clearStack"></param>
	public GameObject Switch(GameObject panel, bool clearStack = true)
	{
		PrepareSwitch(clearStack);
		return Push(panel);
	}

	//Clears the stack or destroys the last panel
	private void PrepareSwitch(bool clearStack)
	{
		// Remove all from stack
		if (clearStack)
		{
			// Walks from the top down so each RemoveAt leaves lower indices unchanged.
			for (int i = panelStack.Count - 1; i >= 0; --i)
			{
				UnityEngine.Object.Destroy(panelStack[i].gameObject);
				panelStack.RemoveAt(i);
			}
		}
		// Remove only the last
		else if (panelStack.Count > 0)
		{
			UnityEngine.Object.Destroy(panelStack[panelStack.Count - 1].gameObject);
			panelStack.RemoveAt(panelStack.Count - 1);
		}
	}

    /// <summary>
    /// Loads the prefab and instantiates it in the canvas
    /// </summary>
    /// <param name="panelPrefabName">Prefab to be loaded</param>
    /// <returns>The instantiated panel</returns>
    public GameObject CreatePanel(string panelPrefabName)
	{
		// Unlike Push, this creates the panel but never adds it to the stack.
		GameObject panelPrefab = Resources.Load<GameObject>(panelPrefabName);

		if (panelPrefab == null)
		{
			Debug.LogWarning("Panel not found: " + panelPrefabName);
			return null;
		}

		GameObject panelGO = UnityEngine.Object.Instantiate(panelPrefab, canvas.transform);
		panelGO.name = panelPrefabName;
        panelGO.SetActive(true);
        panelGO.transform.Reset();
        panelGO.layer = this.gameObject.layer;


        return panelGO;
	}

	/// <summary>
	/// Push a panel over the ones already on the stack.
	/// Disables the previous one.
	/// </summary>
	/// <param name="panelPrefabName">The resources path for teh panel prefab.</param>
	/// <returns></returns>
	public GameObject Push(string panelPrefabName)
	{
		GameObject panelPrefab = Resources.Load<GameObject>(panelPrefabName);

		if (panelPrefab == null)
		{
			Debug.LogWarning("Panel not found: " + panelPrefabName);
			return null;
		}

        GameObject panelGO = UnityEngine.Object.Instantiate(panelPrefab, canvas.transform);
        panelGO.name = panelPrefabName;
        MilkPanel panel = panelGO.GetComponent<MilkPanel>();
        // The instantiated object is kept in the scene even when this check fails and null is
        // returned.
        if (panel == null)
        {
            Debug.LogWarning("Trying to push a panel without MilkPanel: " + panelPrefabName);
            return null;
        }

        Push(panel);
        return panelGO;
	}

    /// <summary>
    /// The object must carry MilkPanel, otherwise it is not stacked and null is returned.
    /// </summary>
    public GameObject Push(GameObject panelGO)
    {
        if (panelGO == null)
            return null;


        MilkPanel panel = panelGO.GetComponent<MilkPanel>();
        if (panel == null)
        {
            Debug.LogWarning("Trying to load a panel without the MilkPanel script: " + panelGO.name);
            return null;
        }

        Push(panel);
        return panelGO;
    }

    private void Push(MilkPanel panel)
    {
        if (panel == null)
            return;

        // Disable previous panel
        if (panelStack.Count > 0)
            panelStack[panelStack.Count - 1].Interactable = false;

        // Place the panel within the canvas
        panel.gameObject.transform.SetParent(canvas.transform, false);
        panel.gameObject.transform.Reset();
        // Matches this object's layer so the UI camera renders the panel.
        panel.gameObject.layer = this.gameObject.layer;
        panel.gameObject.SetActive(true);

        panelStack.Add(panel);

        panel.Interactable = true;

        if (OnPanelChange != null)
            OnPanelChange(panel);
    }

    /// <summary>
    /// Destroys the top panel.
    /// </summary>
    public void Pop()
	{
		if (panelStack.Count > 0)
		{
			MilkPanel panel = panelStack[panelStack.Count - 1];

			panelStack.RemoveAt(panelStack.Count - 1);

			// Removed from the stack first, so OnPanelChange reports the panel underneath.
			panel.Destroy();

			if(OnPanelChange != null)
                if(panelStack.Count <= 0)
                    OnPanelChange(null);
                else
				    OnPanelChange(panelStack[panelStack.Count-1]);

            // Panels are re-enabled a frame later in Update, so the input that closed the dialog
            // doesn't also activate the panel beneath.
            this.enabled = true;
        }
    }

    /// <summary>
    /// Runs for one frame after Pop, then disables itself until the next Pop.
    /// </summary>
    public void Update()
    {
        if (panelStack.Count > 0)
            panelStack[panelStack.Count - 1].Interactable = true;

        this.enabled = false;
    }

    void setWorldUI() {
        // An empty container, placed first among the canvas children so it renders behind every
        // panel, for UI that follows world objects.
        GameObject go = new GameObject("WorldUI");
        worldUI = go.AddComponent<RectTransform>();
        worldUI.SetParent(canvas.transform);
        worldUI.SetAsFirstSibling();
        // Zero size and anchors at the bottom-left corner, so a child's anchored position counts
        // from the canvas corner.
        worldUI.sizeDelta = Vector2.zero;
        worldUI.anchorMin = Vector2.zero;
        worldUI.anchorMax = Vector2.zero;
        worldUI.localScale = Vector3.one;
    }

    /// <summary>
    /// Scale is reset after reparenting so the element keeps its size under the canvas scale.
    /// </summary>
    public void AddToWorldUI(Transform _transform)
    {
        _transform.SetParent(worldUI);
        _transform.localScale = Vector3.one;
    }

    public void ShowMessageBox(string title, string text)
    {
        var yesText = Localization.Get("DialogOK");
        ShowDialog(PanelManager.DefaultDialog, title, text, yesText, false, null);
    }

    /// <summary>
    /// Show a block message dialog on the topmost panel
    /// </summary>
    /// <param name="title"></param>
    /// <param name="text"></param>
    /// <param name="callback"></param>
    public void ShowMessageBox(string title, string text, Action<bool> callback)
    {
        ShowMessageBox(PanelManager.DefaultDialog, title, text, callback);
    }

    public void ShowMessageBox(string DialogPath, string title, string text, Action<bool> callback)
    {
        var yesText = Localization.Get("DialogOK");
        ShowDialog(DialogPath, title, text, yesText, false, callback);
    }
    public static string DefaultYesText { get { return Localization.Get("DialogYes"); } }
    public static string DefaultNoText { get { return Localization.Get("DialogNo"); } }

    public void ShowDialog(string dialogPrefabName, string title, string text, bool delayInteraction, Action<bool> dialogCallback)
    {
        var yesText = DefaultYesText;
        var noText = DefaultNoText;

        ShowDialog(dialogPrefabName, title, text, yesText, noText, delayInteraction, dialogCallback);
    }

    /// <summary>
    /// Show a block message dialog on the topmost panel
    /// </summary>
    /// <param name="title"></param>
    /// <param name="text"></param>
    /// <param name="delayInteraction"></param>
    /// <param name="dialogCallback"></param>
    public void ShowDialog(string title, string text, bool delayInteraction, Action<bool> dialogCallback)
    {
        var yesText = DefaultYesText;
        var noText = DefaultNoText;

        ShowDialog(PanelManager.DefaultDialog, title, text, yesText, noText, delayInteraction, dialogCallback);
    }

    public UIMessageBoxContainer ShowDialog(string dialogPrefabName, string titleText, string bodyText, string yesText, string noText, bool delayInteraction, Action<bool> dialogCallback)
    {
        var dialog = GetDialog(dialogPrefabName);

        if (dialog != null)
        {
            // Wrapped so a null dialogCallback is allowed; the dialog always gets a callback to
            // call.
            dialog.callback = (bool callback) =>
            {
                if (dialogCallback != null)
                    dialogCallback(callback);
            };

            dialog.SetValues(titleText, bodyText, yesText, noText, delayInteraction);
            // The dialog is configured before it is pushed, so it is already filled in on its
            // first visible frame.
            Push(dialog.gameObject);
        }

        return dialog;
    }

    /// <summary>
    /// Show a dialog box with one button
    /// </summary>
    /// <param name="dialogPrefabName"></param>
    /// <param name="titleText"></param>
    /// <param name="bodyText"></param>
    /// <param name="okText"></param>
    /// <param name="delayInteraction"></param>
    /// <param name="dialogCallback"></param>
    public void ShowDialog(string dialogPrefabName, string titleText, string bodyText, string okText, bool delayInteraction, Action<bool> dialogCallback)
    {
        // One-button variant; no No text is supplied.
        var dialog = GetDialog(dialogPrefabName);

        if (dialog != null)
        {
            dialog.callback = (bool callback) =>
            {
                if (dialogCallback != null)
                    dialogCallback(callback);
            };

            dialog.SetValues(titleText, bodyText, okText, delayInteraction);
            Push(dialog.gameObject);
        }
    }

    /// <summary>
    /// Return a dialog box without pusing it to the stack, so it does not get shown
    /// </summary>
    /// <param name="dialogPrefabName"></param>
    /// <returns></returns>
    public UIMessageBoxContainer GetDialog(string dialogPrefabName)
    {
        // Loaded into the scene root; the panel is parented to the canvas only when pushed.
        GameObject prefab = Resources.Load<GameObject>(dialogPrefabName);
        GameObject dialogGO = GameObject.Instantiate(prefab);
        dialogGO.name = dialogPrefabName;

        var dialog = dialogGO.GetComponent<UIMessageBoxContainer>();
        return dialog;
    }

    public void ShowTextInput(string title, string text, string defaultText, TextInputResult dialogCallback)
    {
        var dialog = GetTextInputDialog(PanelManager.DefaultTextInputDialog);

        if (dialog != null)
        {
            dialog.callback = (bool callback, string callbackText) =>
            {
                if (dialogCallback != null)
                    dialogCallback(callback, Lorrevia.PlayerIndex.One, callbackText); //Index not applicable for the default input dialog
            };

            dialog.SetValues(title, text, Localization.Get("DialogOK"), Localization.Get("DialogCancel"), defaultText);
            Push(dialog.gameObject);
        }
    }

    UITextInputContainer GetTextInputDialog(string dialogPrefabName)
    {
        GameObject prefab = Resources.Load<GameObject>(dialogPrefabName);
        GameObject dialogGO = GameObject.Instantiate(prefab);
        dialogGO.name = dialogPrefabName;

        var dialog = dialogGO.GetComponent<UITextInputContainer>();
        return dialog;
    }

}
