/// <summary>
/// Unlock status: Unlocked is 0, then lock reasons; SecretLocked aliases Locked_Secret.
/// </summary>
public enum UnlockState
{
	Unlocked,
	Locked_ItemLevel,
	Locked_Level,
	Locked_DLC,
	Locked_Event,
	Locked_Secret,
	SecretLocked = Locked_Secret
}
