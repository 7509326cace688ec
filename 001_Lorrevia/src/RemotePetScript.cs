/// <summary>
/// A pet variant whose IsRemote property always returns true.
/// </summary>
public class RemotePetScript : PetScript
{
	public override bool IsRemote
	{
		get
		{
			return true;
		}
	}
}
