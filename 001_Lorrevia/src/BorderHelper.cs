/*
 * Converts between Border values, unit grid offsets, fence orientations and input vectors. It also
 * packs a border move or a border with a flip flag into one int. Decoding reverses the packing
 * only while border values stay below 10.
 */
using Lorrevia.Utils;
using UnityEngine;

public static class BorderHelper
{
	public static int EncodeBorder_Move(Border fromBorder, Border toBorder, bool flip)
	{
		// The from border fills multiples of 20, flip adds 10 and the to border sits in the lowest
		// digit. A from value of 2, a to value of 1 and flip give 40 + 10 + 1 = 51.
		return (int)fromBorder * 20 + (int)toBorder + (flip ? 10 : 0);
	}

	public static void DecodeBorder_Move(int value, out Border fromBorder, out Border toBorder, out bool flip)
	{
		fromBorder = (Border)(value / 20);
		int num = value % 20;
		flip = num >= 10;
		// Taking value % 10 drops both the from part and the flip 10. Tracing 51 gives from 2,
		// flip true (51 % 20 = 11) and to 1.
		toBorder = (Border)(value % 10);
	}

	public static int EncodeBorderFlip(Border border, bool flip)
	{
		return (int)border + (flip ? 10 : 0);
	}

	public static Border DecodeBorderFlip(int value, out bool flip)
	{
		flip = value >= 10;
		return (Border)(value % 10);
	}

	public static Int2 GetBorderOffset(this Border border)
	{
		switch (border)
		{
		// Top and any unlisted value fall to the default, so they map to Up.
		default:
			return Int2.Up;
		case Border.Left:
			return Int2.Left;
		case Border.Right:
			return Int2.Right;
		case Border.Bottom:
			return Int2.Down;
		}
	}

	public static Border GetOpposite(this Border border)
	{
		switch (border)
		{
		default:
			return Border.Bottom;
		case Border.Left:
			return Border.Right;
		case Border.Right:
			return Border.Left;
		case Border.Bottom:
			return Border.Top;
		}
	}

	/// <summary>
	/// Only exact unit offsets match; diagonals, zero or longer offsets return null.
	/// </summary>
	public static Border? GetBorder(Int2 offset)
	{
		if (offset == Int2.Right)
		{
			return Border.Right;
		}
		if (offset == Int2.Left)
		{
			return Border.Left;
		}
		if (offset == Int2.Down)
		{
			return Border.Bottom;
		}
		if (offset == Int2.Up)
		{
			return Border.Top;
		}
		return null;
	}

	public static Int2 GetOrientationOffset(this FenceOrientation orientation)
	{
		switch (orientation)
		{
		// Every orientation other than Vertical maps to Down.
		default:
			return Int2.Down;
		case FenceOrientation.Vertical:
			return Int2.Left;
		}
	}

	public static Border? GetDirection(Vector2 value)
	{
		// A zero vector has no angle, so it returns null before any angle is computed.
		if (value.sqrMagnitude == 0f)
		{
			return null;
		}
		switch (GameMath.AngleTo4Direction(GameMath.VectorAngle(value)))
		{
		case GameMath.Direction.Down:
			return Border.Bottom;
		case GameMath.Direction.Left:
			return Border.Left;
		case GameMath.Direction.Right:
			return Border.Right;
		case GameMath.Direction.Up:
			return Border.Top;
		default:
			return null;
		}
	}

	public static bool IsValidFenceJumpDirection(Border direction, Vector2 posInCell)
	{
		// A jump is allowed only when the position lies beyond 0.7 or below 0.3 on the axis of the
		// chosen side, which is near the border being crossed; any other direction is rejected.
		switch (direction)
		{
		case Border.Top:
			return posInCell.y > 0.7f;
		case Border.Right:
			return posInCell.x > 0.7f;
		case Border.Left:
			return posInCell.x < 0.3f;
		case Border.Bottom:
			return posInCell.y < 0.3f;
		default:
			return false;
		}
	}
}
