/*
 * Adds farm-specific network message ids 55 to 60 to those of MilkMsgType, with FWF_Highest at 61,
 * one past the last.
 */
using UnityEngine;
using UnityEngine.Networking;

class FWFMsgType : MilkMsgType {

    public const short FWF_ChatMsg =            55;
    public const short FWF_QuickChatMsg =       56;
    public const short FWF_FarmData =           57;
    public const short FWF_FarmPlayerData =     58;
    public const short FWF_NewPlayerData =      59;
    public const short FWF_GameLoaded =         60;
    public const short FWF_Highest =            61;
}
