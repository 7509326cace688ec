/// <summary>
/// Fence orientation, Horizontal 0 or Vertical 1; Top aliases Horizontal.
/// </summary>
public enum FenceOrientation
{
	Horizontal,
	Vertical,
	Top = Horizontal
}
