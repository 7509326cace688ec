/*
 * Serializable settings for one decoration slot: offset, rotation, gesture 0–3, and display flags.
 */
using UnityEngine;

namespace Logic.Farm
{
	[System.Serializable]
	public class DecorationSlot
	{
		public UnityEngine.Vector3 PositionOffset;
		public float Rotation;
		[Range(0, 3)] public int GestureIndex;
		public bool HideBackpack;
		
		public bool SkipExitTransition;
	}
}
