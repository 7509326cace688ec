/*
 * Enums for blur kernel size, Small to Big, and for blur render mode: Screen, UI or OnlyUI.
 */
using UnityEngine;

namespace SuperBlur
{
	public enum BlurKernelSize
	{
		Small,
		Medium,
		Big
	}

	public enum RenderMode
	{
		Screen,
		UI,
		OnlyUI
	}
}
