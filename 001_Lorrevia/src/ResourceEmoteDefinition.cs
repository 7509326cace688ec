/*
 * Emote resource made of start, middle and end animations. Each animation has a body clip, face
 * clips and a frame count.
 */
using System;

using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Resources (Emote)")]
public class ResourceEmoteDefinition : ResourceDefinition
{
	/// <summary>
	/// A middle animation with FrameCount 0 marks the emote as looping.
	/// </summary>
	public bool IsLooped
	{
		get
		{
			return MiddleAnim != null && this.MiddleAnim.FrameCount == 0;
		}
	}

	[Header("Animation Properties")]

	public AnimationData StartAnim;
	
	public AnimationData MiddleAnim;
	
	public AnimationData EndAnim;

	public bool AllowTransitionFx = true;

	[Serializable]
	public class AnimationData
	{
		/// <summary>
		/// FrameCount divided by 30, so 45 frames gives 1.5.
		/// </summary>
		public float TimeLength
		{
			get
			{
				return (float) FrameCount / 30.0f;
			}
		}

		public AnimationClip BodyClip;
		
		public AnimationClip[] FaceClip;
		
		public uint FrameCount;
	}
}
