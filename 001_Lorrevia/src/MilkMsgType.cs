/*
 * Defines custom message type codes numbered directly after the library's highest built-in MsgType
 * code, with MilkHighest marking the end of the custom range.
 */
using UnityEngine;
using UnityEngine.Networking;

internal class MilkMsgType : MsgType
{
	public const short MilkStartGame = MsgType.Highest + 1;
	public const short MilkEndGame = MsgType.Highest + 2;
	public const short MilkPlayerSnapshot = MsgType.Highest + 3;
	public const short MilkVoice = MsgType.Highest + 4;
	public const short MilkKeepAlive = MsgType.Highest + 5;
	public const short MilkSessionInfo = MsgType.Highest + 6;
	public const short MilkHighest = MsgType.Highest + 7;
};
