using UnityEngine;
using Lorrevia.Utils;

[CreateAssetMenu(menuName = "Definitions/Lorrevia/Bone Name")]
public class BoneNameDefinition : ScriptableObject
{
    [System.Serializable]
    public struct BoneName
    {
        public string BoneId;
        public string[] BoneNames;
    }

    public BoneName[] BoneNameList;

    /// <summary>
    /// Tries each alias of the matching BoneId in order and returns the first child found; null
    /// when the id is unknown or no alias exists under the parent.
    /// </summary>
    public GameObject FindBone(GameObject parent, string boneName)
    {
        foreach (BoneName bone in BoneNameList)
        {
            // Several entries may share an id; all are searched in list order.
            if (bone.BoneId != boneName) continue;

            foreach (string s in bone.BoneNames)
            {
                GameObject go = parent.GetChild(s, false, true);
                if (go != null) return go;
            }
        }

        return null;
    }
}
