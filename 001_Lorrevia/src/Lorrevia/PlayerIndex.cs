namespace Lorrevia
{
	/// <summary>
	/// A local player slot. The platform signs in one gamer per slot.
	/// </summary>
	public enum PlayerIndex
	{
		One
	}
}
