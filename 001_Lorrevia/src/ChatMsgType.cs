/// <summary>
/// Six chat message kinds, 0 to 5; the last four names alias earlier values.
/// </summary>
public enum ChatMsgType
{
	PlayerLocal,
	SystemLog,
	SystemDebug,
	SystemError,
	PlayerRemote_Ourselves,
	PlayerRemote,
	Player_Ourselves = PlayerLocal,
	Server = SystemLog,
	MilkDebug = SystemDebug,
	MilkError = SystemError
}
