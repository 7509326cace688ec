/*
 * Lists every DLC as a button showing its localized name, image, owned mark and new mark, inside a
 * scroll view that centres the selected button. Each time the panel becomes interactable, a
 * coroutine clears and rebuilds the buttons over two frames. It then reselects the last clicked
 * index and passes the buttons to the centering helper. Clicking a button records its index and
 * starts a purchase when the DLC is not owned. Selecting a new button for the first time marks it
 * visited and hides its new mark. The farm manager is created in Awake when absent, since
 * ownership, visited state and the farm list all come from it.
 */
using System.Collections;
using System.Text;
using Lorrevia;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class DLCListScreen : MilkPanel
{
    public GameObject ButtonPrefab;

    private Transform buttonRoot;
    private UICenterOnSelected centerOnSelectedRef;

    /// <summary>
    /// Index of the last clicked button, used to restore the selection after the list is rebuilt.
    /// </summary>
    private int lastSelectIndex = 0;

    public override void Awake()
    {
        base.Awake();

        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content", false, false).transform;

        if (Logic.Mode.FarmManager.Instance == null)
        {
            // Creates the farm manager for player one when the screen opens without one.
            Logic.Mode.FarmManager.Initialize(PlayerIndex.One);
        }
    }

    protected override void OnInteractable(bool value)
    {
        // Only becoming interactable triggers a rebuild; becoming non-interactable does nothing
        // here.
        if (value)
        {
            // Stopping first keeps two rebuilds from interleaving their destroy and create steps.
            StopAllCoroutines();
            StartCoroutine(updateButtons(lastSelectIndex));
        }
    }

    private IEnumerator updateButtons(int selectIndex = 0)
    {
        yield return null; //wait for visit to get set
        buttonRoot.gameObject.DestroyChildren(false);

        yield return null; //wait for them to destroy
        if (Logic.Mode.FarmManager.Instance != null)
        {
            // The selected index is clamped to 0..4, e.g. 7 becomes 4.
            selectIndex = Mathf.Clamp(selectIndex, 0, 4);

            var farms = Logic.Mode.FarmManager.Instance.Farms;

            // Buttons are only built when at least one farm exists.
            if (farms.Count > 0)
            {
                int temp = 0;

                for (int i = 0; i < DLCManager.DLCList.Count; i++)
                {
                    var dlc = DLCManager.DLCList[i];
                    
                    // temp rises with i, so each button's index equals its position in DLCList and
                    // its child order.
                    setButton(temp++, dlc);
                }

                if (DLCManager.DLCList.Count > 0)
                {
                    EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);

                    // Buttons are read back from buttonRoot, so the helper gets them in display
                    // order.
                    var newBtns = new Button[buttonRoot.childCount];
                    for (int i = 0; i < newBtns.Length; i++)
                    {
                        newBtns[i] = buttonRoot.GetChild(i).GetComponent<Button>();
                    }
                    centerOnSelectedRef.SetWidgets(newBtns);
                }
            }
        }

    }

    private void setButton(int index, DLC dlc)
    {
        GameObject newButtonObj = Instantiate(ButtonPrefab, buttonRoot);
        // Tilts the first child by a random angle between -5 and 5 degrees; Random.value 0.25
        // gives -2.5.
        newButtonObj.transform.GetChild(0).localEulerAngles = new Vector3(0, 0, Mathf.Lerp(-5, 5, Random.value));

        TextMeshProUGUI name = newButtonObj.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Name", false);
        name.text = Localization.Get(dlc.FullId, true);

        StringBuilder sb = new StringBuilder();

        GameObject ownedObj = newButtonObj.GetChild("Owned", false, false);
        if (ownedObj != null)
        {
            Image owned = ownedObj.GetComponent<Image>();
            // Owned DLC shows the mark in white; otherwise it is fully transparent rather than
            // hidden.
            owned.color = Logic.Mode.FarmManager.Instance.OwnsDLC(dlc.Dlc) ? Color.white : new Color(1, 1, 1, 0);
        }

        // A DLC counts as new until the farm manager records it as visited.
        bool isNew = !Logic.Mode.FarmManager.Instance.IsItemVisited(dlc);
        GameObject newObj = newButtonObj.GetChild("New", false, false);
        Image newIcon = null;
        if (newObj)
        {
            newIcon = newObj.GetComponent<Image>();
            newIcon.color =  isNew ? Color.white : new Color(1, 1, 1, 0);
        }


        Texture tex = DLCManager.GetTexture(dlc);

        var image = newButtonObj.GetComponentInChildrenWithSuffix<RawImage>("Image", false);
        image.texture = tex;

        Button btn = newButtonObj.GetComponent<Button>();
        // The click handler captures this button's index and DLC.
        btn.onClick.AddListener(() =>
        {
            lastSelectIndex = index;
            showDLC(dlc);
        });
        
        // The selection notifier is added only to new DLC, so already visited ones are never
        // marked again.
        if (isNew)
        {
            var selectionNotifier = btn.gameObject.AddComponent<UISelectionNotifier>();
            selectionNotifier.OnSelection += () =>
            {
                // Marks visited and hides the mark only when the button has a "New" icon.
                if (newIcon != null)
                {
                    Logic.Mode.FarmManager.Instance.SetVisitedItem(dlc);
                    newIcon.color = new Color(1, 1, 1, 0);
                }
            };
        }
    }

    private void showDLC(DLC dlc)
    {
        // Only unowned DLC starts a purchase; clicking owned DLC does nothing further.
        if (!Logic.Mode.FarmManager.Instance.OwnsDLC(dlc.Dlc))
        {
            Logic.Mode.FarmManager.Instance.TryPurchaseDLC(dlc);
        }
    }

}
