/// <summary>
/// Four gesture slots, numbered 0 to 3, followed by Count 4.
/// </summary>
public enum GestureIndex
{
	One,
	Two,
	Three,
	Four,
	Count
}
