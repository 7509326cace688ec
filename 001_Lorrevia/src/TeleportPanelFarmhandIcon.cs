/*
 * Places a farmhand's icon on a map panel each frame by turning its world x and z into fractions
 * of the farm size and scaling them by the panel rect. For example, x 50 in a farm 200 wide on a
 * panel 400 wide gives 100. The icon destroys itself when the farmhand's building is removed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TeleportPanelFarmhandIcon : MonoBehaviour {
    public GameObject ButtonRoot {
        set { buttonRoot = value; }
    }

    public FarmhandScript Farmhand {
        set { farmhand = value; }
    }

    private void Start() {
        // Both setters must be called before Start. Without a root, rectTransform stays null and
        // Update does nothing.
        if (buttonRoot == null) {
            return;
        }

        rectTransform = GetComponent<RectTransform>();
        farmhand.Building.OnRemoved += Building_OnRemoved;
    }
    private void Building_OnRemoved(Logic.Farm.Buildings.BaseBuilding obj) {
        Destroy(gameObject);
    }
    private void OnDestroy() {
        if(farmhand.Building != null) {
            farmhand.Building.OnRemoved -= Building_OnRemoved;
        }
    }

    private void Update() {
        if (buttonRoot == null || rectTransform == null) {
            return;
        }
        RectTransform rect = buttonRoot.GetComponent<RectTransform>();
        Vector2 uv = new Vector2(
            farmhand.transform.position.x / GameGlobals.FarmWorldSize.x,
            farmhand.transform.position.z / GameGlobals.FarmWorldSize.y);
        uv.x *= rect.rect.width;
        uv.y *= rect.rect.height;
        rectTransform.anchoredPosition = uv;
    }

    private GameObject buttonRoot;
    private FarmhandScript farmhand;
    private RectTransform rectTransform;
}
