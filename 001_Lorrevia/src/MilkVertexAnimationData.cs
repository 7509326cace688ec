using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Easy and simple way of storing animation data (similar to an animation clip)
/// </summary>
[System.Serializable]
[CreateAssetMenu(fileName = "MilkVertexAnimData", menuName = "Definitions/Lorrevia/Vertex Animation Data")]
public class MilkVertexAnimationData : ScriptableObject
{
    [System.Serializable]
                public class VertexAnimationEvent
    {
        public string Parameter;
        public string Function;
        public float Time;

        public void Trigger(GameObject go)
        {
            // Listeners without a matching method are ignored.
            go.SendMessage(Function, Parameter, SendMessageOptions.DontRequireReceiver);
        }
    }

    [System.Serializable]
    public class VertexAnimationInfo
    {
        public string Name;
        public float Length;
        public VertexAnimationEvent[] EventList;
        /// <summary>
        /// FrameCount, Speed and FramesPerSecond go into the shader clip parameters as floats.
        /// </summary>
        public uint FrameCount = 1;
        public float Speed = 1f;
        public uint FramesPerSecond = 4;
        public bool Loop = true;
    }

    public Vector2 TextureSize; //Size of the texture
    public uint BoneCount = 1;
    public List<VertexAnimationInfo> AnimationList; //List containing all the animation infos

    /// <summary>
    /// Writes defaults into the shared material, so every renderer using it is affected;
    /// per-instance values come from the property block.
    /// </summary>
    public void Fill(Material mat)
    {
        mat.SetFloat("_AnimTexWidth", TextureSize.x);
        mat.SetFloat("_AnimTexHeight", TextureSize.y);
        mat.SetFloat("_AnimBoneCount", BoneCount);

        if (AnimationList.Count > 0)
        {
            mat.SetFloat("_ClipAIndex", 0);
            mat.SetFloat("_ClipAFrameCount", AnimationList[0].FrameCount);
            mat.SetFloat("_ClipASpeed", AnimationList[0].Speed);
            mat.SetFloat("_ClipAFramerate", AnimationList[0].FramesPerSecond);

            // Clip B is clip 1 when there are two or more clips, otherwise clip 0.
            int index = (int)Mathf.Clamp01(AnimationList.Count - 1);

            mat.SetFloat("_ClipBIndex", index);
            mat.SetFloat("_ClipBFrameCount", AnimationList[index].FrameCount);
            mat.SetFloat("_ClipBSpeed", AnimationList[index].Speed);
            mat.SetFloat("_ClipBFramerate", AnimationList[index].FramesPerSecond);
        }
    }
}
