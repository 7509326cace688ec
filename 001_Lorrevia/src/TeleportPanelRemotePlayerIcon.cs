/*
 * Keeps a remote player's icon on a map panel, mapping world x and z to panel units in proportion
 * to the farm size. At Start it fills the icon's picture and name from the player's gamer data
 * when that data is present.
 */
using Lorrevia.Game;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;

class TeleportPanelRemotePlayerIcon : MonoBehaviour {

    public GameObject ButtonRoot {
        set {
            buttonRoot = value;
        }
    }

    public PlayerScript Player {
        set {
            player = value;
        }
    }

    void Start() {
        // Player and ButtonRoot must be set before Start. If either is missing, rectTransform is
        // never set and Update skips every frame.
        if (player == null) {
            return;
        }

        if (buttonRoot == null) {
            return;
        }
        rectTransform = GetComponent<RectTransform>();
        if (player.PlayerSelection != null && player.PlayerSelection.Gamer != null) {
            RawImage gamerpic = SceneUtils.GetComponentInChildrenWithSuffix<RawImage>(gameObject, "Gamerpic", false);
            if (gamerpic != null) {
                gamerpic.texture = player.PlayerSelection.Gamer.GetTexture(GamerTextureSize.Large);
            }
            TMPro.TextMeshProUGUI gamertag = SceneUtils.GetComponentInChildrenWithSuffix<TMPro.TextMeshProUGUI>(gameObject, "Label", false);
            if (gamertag != null) {
                gamertag.text = player.PlayerSelection.Gamertag;
            }
        }
    }


    void Update() {
        if (player == null || buttonRoot == null || rectTransform == null) {
            return;
        }

        Vector3 position;
        // A player inside a house is drawn at the house's position instead of their own.
        if (player.IsInHouse) {
            position = player.House.WorldPosition;
        } else {
            position = player.transform.position;
        }

        RectTransform rect = buttonRoot.GetComponent<RectTransform>();
        Vector2 uv = new Vector2(
            position.x / GameGlobals.FarmWorldSize.x,
            position.z / GameGlobals.FarmWorldSize.y);
        // Farm-size fractions become panel units, with world z mapped to the panel's vertical
        // axis.
        uv.x *= rect.rect.width;
        uv.y *= rect.rect.height;
        rectTransform.anchoredPosition = uv;

    }

    GameObject buttonRoot;
    PlayerScript player;
    RectTransform rectTransform;
}
