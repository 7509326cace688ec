/*
 * Relays the online session's chat entries into the MilkUIChat window and styles each line before
 * it is shown. Start replays the entries the network logic already holds, then subscribes for new
 * ones, and OnDestroy removes that subscription. NetworkLogic_OnChatEntryAdded posts each entry
 * with a ChatMsgType, and FilterText reads that type to tint the line, blank it or, for the local
 * player's typed text, send it over the network instead. ChatSelected marks the local player busy
 * while the chat input has focus.
 */
using static FWFNetworkLogic;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using static MilkUIChat;
using System;
using UnityEngine;

public class ChatFilter : MonoBehaviour, MilkUIChatFilter
{
    private FarmWithFriendsGameData persistentGameData;

    private void Awake()
    {
        // Without a network manager there is no session to show, so the object is disabled here,
        // and Unity then never calls Start on it.
        if (MilkNetworkManager.singleton == null)
        {
            gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        if (MilkNetworkManager.singleton != null)
        {
            persistentGameData = GameManager.GetGameData<FarmWithFriendsGameData>();
            if (persistentGameData != null && persistentGameData.IsOnline)
            {
                // Entries that arrived before this component started are replayed first, so
                // earlier lines of the session appear before new ones stream in.
                foreach (ChatEntry chatEntry in persistentGameData.NetworkLogic.ChatEntries)
                {
                    NetworkLogic_OnChatEntryAdded(chatEntry);
                }
                persistentGameData.NetworkLogic.OnChatEntryAdded += NetworkLogic_OnChatEntryAdded;
                GetComponent<MilkUIChat>().OnSelected += ChatSelected;
            }
        }
    }

    private void NetworkLogic_OnChatEntryAdded(ChatEntry entry)
    {
        switch (entry.msgType)
        {
            case ChatMsgTypes.Text:
            case ChatMsgTypes.QuickText:

                ChatMsgType msgType;
                // Entries flagged isLocal get their own type, so FilterText tints our own lines
                // differently from other players' lines.
                if (entry.isLocal)
                    msgType = ChatMsgType.PlayerRemote_Ourselves;
                else
                    msgType = ChatMsgType.PlayerRemote;

                // Example: gamertag P1 and text hi post "P1: hi"; FilterText later treats
                // everything before the first colon as the name to tint.
                MilkUIChat.PostMessage(entry.Gamertag + ": " + entry.Text, (int)msgType);

                break;
            case ChatMsgTypes.Connected:
                MilkUIChat.PostMessage(string.Format(Localization.Get("Chat_PlayerJoinedLobby"), entry.Gamertag), (int)ChatMsgType.Server);
                break;
            case ChatMsgTypes.Disconnected:
                MilkUIChat.PostMessage(string.Format(Localization.Get("Chat_PlayerLeftLobby"), entry.Gamertag), (int)ChatMsgType.Server);
                break;
            case ChatMsgTypes.ChatLimitWarning:
                MilkUIChat.PostMessage(string.Format(Localization.Get("Chat_LimitReached"), entry.Gamertag), (int)ChatMsgType.Server);
                break;
        }
    }

    /// <summary>
    /// The local player is busy chatting while the chat's input is selected, and until the end of
    /// the frame that deselects it, so the key that ends the chat (Escape) does not also pause.
    /// </summary>
    private void ChatSelected(bool selected)
    {
        // The player is read now and captured by the delayed callback below.
        LocalPlayerScript player = StageScript.Instance.LocalPlayer;
        if (selected)
            player.Busy(LocalPlayerScript.BusyStates.Chat);
        else
            StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
            {
                // Only a Chat busy state is cleared, so any other busy state set in the meantime
                // is left in place.
                if (player.BusyState == LocalPlayerScript.BusyStates.Chat)
                    player.Resume();
            }));
    }

    private void OnDestroy()
    {
        // Mirrors the condition under which Start subscribed; when Start skipped setup,
        // persistentGameData is null and nothing is removed.
        if (persistentGameData != null && persistentGameData.IsOnline)
        {
            persistentGameData.NetworkLogic.OnChatEntryAdded -= NetworkLogic_OnChatEntryAdded;
        }
    }

    /// <summary>
    /// Wraps the text before the first colon in a TextMeshPro color tag and keeps the colon and the
    /// rest, e.g. "P1: hi" with ff6600 becomes "&lt;#ff6600&gt;P1&lt;/color&gt;: hi". The input
    /// must contain a colon.
    /// </summary>
    string tintUsername(string textLine, string hexCode)
    {
        int colonIndex = textLine.IndexOf(':');
        string username = textLine.Substring(0, colonIndex);
        textLine = "<#" + hexCode + ">" + username + "</color>" + textLine.Substring(colonIndex);
        return textLine;
    }

    static public string GetQuickChatText(int category, int index, string characterId)
    {
        return "QuickChatPlaceholder";
    }

    /// <summary>
    /// Types not listed below come back unchanged. Player_Ourselves text goes to SendChat and is
    /// blanked, so it is not shown directly; our own lines are shown from chat entries with isLocal
    /// set.
    /// </summary>
    public string FilterText(string unfilteredText, int msgType)
    {
        switch (msgType)
        {
            case (int)ChatMsgType.Player_Ourselves:
                persistentGameData.NetworkLogic.SendChat(unfilteredText);
                unfilteredText = string.Empty;
                break;

            case (int)ChatMsgType.PlayerRemote:
                unfilteredText = tintUsername(unfilteredText, "ff6600");
                break;

            case (int)ChatMsgType.PlayerRemote_Ourselves:
                unfilteredText = tintUsername(unfilteredText, "0066ff");
                break;

            case (int)ChatMsgType.Server:
                unfilteredText = "<#fffd7c>" + unfilteredText + "</color>";
                break;
            case (int)ChatMsgType.MilkError:
                unfilteredText = "<#ff4545>" + unfilteredText + "</color>";
                break;
            case (int)ChatMsgType.MilkDebug:
                unfilteredText = string.Empty;
                break;
        }
        return unfilteredText;
    }
}
