/*
 * Asset holding game tips, which GetTip loads from Resources on first use and keeps in a static
 * field. Tips come from a shuffled copy of the list. Each tip is handed out once before the copy
 * is reshuffled and started over.
 */
using Lorrevia.Utils;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Other/Game Tips")]
public class GameTips : ScriptableObject {

    public List<Tip> Tips;

    private List<Tip> shuffleTips;

    private int nextTip;

    private Tip _GetTip() {

        if (shuffleTips == null || shuffleTips.Count == 0) {
            shuffleTips = new List<Tip>(Tips);
            GameMath.Shuffle(shuffleTips);
            nextTip = 0;
        } else if (nextTip >= shuffleTips.Count) {
            GameMath.Shuffle(shuffleTips);
            nextTip = 0;
        }

        return shuffleTips[nextTip++];

    }

    static private GameTips instance;
    static public Tip GetTip() {
        if(instance == null) {
            instance = Resources.Load<GameTips>("GameTips");
        }
        return instance._GetTip();
    }

    [System.Serializable]
    public class Tip {
        public string Message;
        public Sprite Texture;
    }

}
