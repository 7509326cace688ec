/*
 * Represents a placed farm decoration that holds at most one payload: a sign item, a flag, a
 * planter item or guest book entries. Which payload applies is chosen by Definition.Interaction.
 * Each public setter applies the change locally through its matching underscore helper, which
 * raises OnDataChange; when online and the acting player is the local one, it also sends the
 * change through NetworkLogic. Interact maps the interaction type to a dialog opened on the next
 * frame, a ball reset or a gesture start. The JSON and binary save methods extend the base
 * building format with the payload, so writer and reader must switch on the same interaction type.
 */
using Logic.Farm.Buildings;
using Logic.Farm.Contents;
using Lorrevia.Game;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Logic.Farm.Buildings {
    public class Decoration : BaseBuilding, IGestureLocation {
        /// <summary>
        /// Common base for the payload held in decorationData; the typed accessors read it back
        /// with "as" casts.
        /// </summary>
        public abstract class DecorationData {
        }
        public class SignData : DecorationData {
            public FarmItemDefinition Item;
        }

        public class FlagData : DecorationData {
            public FlagDefinition Flag;
        }

        /// <summary>
        /// Carries no state; ResetBall raises a fresh instance through OnDataChange as a signal and
        /// never stores it in decorationData.
        /// </summary>
        public class BallData : DecorationData {
        }
        public class PlanterData : DecorationData {
            public FarmItemDefinition Item;
        }

        public class GuestBookData : DecorationData {
            /// <summary>
            /// Kept in insertion order. _SignGuestbook removes an earlier entry with the same
            /// UniqueId before appending, so a visitor who signs again moves to the end.
            /// </summary>
            List<GuestBookEntry> entries = new List<GuestBookEntry>();

            public List<GuestBookEntry> Entries {
                get { return entries; }
            }

            /// <summary>
            /// Binary layout is a 16-bit count followed by each entry's own block, matching the
            /// ReadInt16 in Read.
            /// </summary>
            public void Write(System.IO.BinaryWriter writer) {
                var count = Entries.Count;
                writer.Write((short)count);
                for (var i = 0; i < count; i++) {
                    Entries[i].Write(writer);
                }
            }

            /// <summary>
            /// Appends to whatever entries already exist rather than clearing them; FromBinary
            /// calls it on a freshly created instance.
            /// </summary>
            public void Read(System.IO.BinaryReader reader) {
                var count = reader.ReadInt16();
                for (var i = 0; i < count; i++) {
                    Entries.Add(GuestBookEntry.Read(reader));
                }
            }

            public JObject ToJson() {
                var json = new JObject();
                var entriesJson = new JArray();
                foreach (var entry in Entries) {
                    entriesJson.Add(entry.ToJson());
                }

                json.Add("entries", entriesJson);

                return json;
            }

            /// <summary>
            /// A null object gives null. A missing or non-array "entries" value gives an empty book
            /// rather than null.
            /// </summary>
            public static GuestBookData FromJson(JObject json) {
                if (json == null) return null;
                var result = new GuestBookData();
                var entriesArray = json.GetValue("entries") as JArray;
                if (entriesArray != null) {
                    for (var i = 0; i < entriesArray.Count; i++) {
                        result.entries.Add(GuestBookEntry.FromJson(entriesArray[i] as JObject));
                    }
                }
                return result;
            }

            /// <summary>
            /// EntryText is the number of a localized message, not the message itself. GetText
            /// builds the key from it, so entryText 3 looks up "Guestbook3".
            /// </summary>
            public struct GuestBookEntry {
                public int EntryText;
                public string UniqueId;
                public string GamerData;
                public DateTime Date;

                public GuestBookEntry(string uniqueId, string gamerData, int entryText, DateTime date) {
                    UniqueId = uniqueId;
                    GamerData = gamerData;
                    EntryText = entryText;
                    Date = date;
                }

                public string GetText() {
                    return GetText(EntryText);
                }

                public static string GetText(int entryText) {
                    return Localization.Get("Guestbook" + entryText);
                }

                public void Write(System.IO.BinaryWriter writer) {
                    // The field order here must match Read. EntryText is written as a single byte,
                    // so only values 0 to 255 round-trip through binary.
                    writer.Write((byte)EntryText);
                    writer.Write(UniqueId);
                    writer.Write(GamerData);
                    // Only the tick count is stored, so Read rebuilds the date with an unspecified
                    // DateTimeKind.
                    writer.Write(Date.Ticks);
                }

                public JObject ToJson() {
                    var json = new JObject();

                    json.Add("text", EntryText);
                    json.Add("uniqueId", UniqueId);
                    json.Add("gamer", GamerData);
                    json.Add("ticks", Date.Ticks);

                    return json;
                }

                public static GuestBookEntry Read(System.IO.BinaryReader reader) {
                    var text = reader.ReadByte();
                    var uniqueId = reader.ReadString();
                    var gamerData = reader.ReadString();
                    var ticks = reader.ReadInt64();

                    return new GuestBookEntry(uniqueId, gamerData, text, new DateTime(ticks));
                }

                public static GuestBookEntry FromJson(JObject json) {
                    // Missing fields fall back to 0 and empty strings; ticks of 0 gives
                    // DateTime.MinValue.
                    var text = JsonHelper.ParseIntAttribute(json, "text", 0);
                    var uniqueId = JsonHelper.GetAttribute(json, "uniqueId", string.Empty);
                    var gamerData = JsonHelper.GetAttribute(json, "gamer", string.Empty);
                    var ticks = JsonHelper.ParseLongAttribute(json, "ticks", 0);

                    return new GuestBookEntry(uniqueId, gamerData, text, new DateTime(ticks));
                }
            }
        }

        public DecorationDefinition Definition {
            get { return definition as DecorationDefinition; }
        }

        /// <summary>
        /// Planter decorations start with the CropBroccoli item, so they show a plant before any
        /// player picks one; a later load through FromJson or FromBinary replaces it only when a
        /// stored item resolves.
        /// </summary>
        public Decoration(FarmData data, DecorationDefinition definition, FarmTileId topLeftTile, float floorHeight, int rotation, uint id)
            : base(data, definition, topLeftTile, floorHeight, rotation, id) {
            if (definition.Interaction == DecorationDefinition.DecorationInteractionTypes.Planter) {
                _SetPlanterData(ShopManager.GetFarmItem("CropBroccoli"));
            }

            //HACK: There is no 'OnMovedOrRecycled' so we intercept both and spread on the same event.
            OnMoved += Decoration_OnMoved;
            // The handler ignores the building argument it receives and passes this decoration as
            // the gesture location.
            OnRemoved += Decoration_OnMoved;
        }

        public Decoration(FarmData farmData) : base(farmData) {

        }

        /// <summary>
        /// Receives the stored payload instance itself for sign, flag, planter and guest book
        /// changes, and a new BallData for ball resets.
        /// </summary>
        public event Action<DecorationData> OnDataChange;
        public event Action<IGestureLocation> OnMovedOrRecycled;

        /// <summary>
        /// Holds at most one payload; each typed accessor returns null when nothing is set or when
        /// the stored payload is of another type.
        /// </summary>
        private DecorationData decorationData;

        private void Decoration_OnMoved(BaseBuilding obj) {
            OnMovedOrRecycled?.Invoke(this);
        }

        #region IGestureLocation

        /// <summary>
        /// Only the GestureSlotted interaction type counts as slotted; the plain Gesture type does
        /// not.
        /// </summary>
        bool IGestureLocation.IsSlotted {
            get { return Definition.Interaction == DecorationDefinition.DecorationInteractionTypes.GestureSlotted; }
        }

        int IGestureLocation.SlotCount {
            get { return Definition.GestureSlots.Count; }
        }

        /// <summary>
        /// Indexes GestureSlots directly, so slotIndex must be within 0 to SlotCount - 1.
        /// </summary>
        DecorationSlot IGestureLocation.GetSlot(int slotIndex) {
            return Definition.GestureSlots[slotIndex];
        }

        /// <summary>
        /// Scans every non-null player on the stage for one gesturing at this decoration.
        /// Non-slotted decorations always report false, even while someone gestures at them.
        /// </summary>
        bool IGestureLocation.IsOccupied {
            get {
                if (Definition.Interaction == DecorationDefinition.DecorationInteractionTypes.GestureSlotted) {
                    foreach (var p in StageScript.Instance.Players) {
                        if (p == null) continue;
                        if (p.DecorationBeingGestured == this) return true;
                    }
                }
                return false;
            }
        }

        IGestureResourceDefinition IGestureLocation.GetResources() {
            return ShopManager.GetResources<FarmGestureResourceDefinition>(Definition);
        }

        #endregion IGestureLocation

        /// <summary>
        /// Only Recycle is handled; any other work type returns false with reason None. With
        /// performWork false, this only checks, so the recycle case still returns true when the
        /// decoration is free. It is refused with NotPermitted while a slotted gesture is in use.
        /// </summary>
        public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason) {
            switch (workType) {
                case WorkType.Recycle:
                    if (((IGestureLocation)this).IsOccupied) {
                        failReason = FailedActionReason.NotPermitted;
                        return false;
                    }

                    if (performWork) {
                        // The refund is computed from Definition before RemoveBuilding. It is
                        // credited to the player and then reported to ActionPerformed with 0 XP.
                        var recycleMoney = farmData.GetRecycleMoney(Definition);
                        farmData.EarnMoney(recycleMoney, player);
                        farmData.RemoveBuilding(this);
                        farmData.ActionPerformed(WorldPosition, 0, recycleMoney);
                    }

                    failReason = FailedActionReason.None;
                    return true;
            }

            failReason = FailedActionReason.None;
            return false;
        }

        public SignData SignContents {
            get { return decorationData as SignData; }
        }

        public FlagData FlagContents {
            get { return decorationData as FlagData; }
        }

        public PlanterData PlanterContents {
            get { return decorationData as PlanterData; }
        }

        public GuestBookData GuestBookContents {
            get { return decorationData as GuestBookData; }
        }

        /// <summary>
        /// Both branches apply the change locally. Only the local player's own changes are
        /// forwarded to NetworkLogic; changes made online for any other player are applied without
        /// being sent again.
        /// </summary>
        public void SetSignData(PlayerScript player, FarmItemDefinition shopItem) {
            if (StageScript.Instance.IsOnline) {
                _SetSignData(shopItem);
                if (player == StageScript.Instance.LocalPlayer) {
                    StageScript.Instance.NetworkLogic.SendSetSignData(player, this, shopItem);
                }
            } else {
                _SetSignData(shopItem);
            }
        }
        /// <summary>
        /// Reuses an existing SignData instance when there is one. Otherwise it replaces
        /// decorationData, which may hold a payload of another type, with a new SignData.
        /// </summary>
        void _SetSignData(FarmItemDefinition shopItem) {
            var data = decorationData as SignData;
            if (data == null) {
                data = new SignData();
                decorationData = data;
            }

            data.Item = shopItem;

            OnDataChange?.Invoke(data);
        }

        /// <summary>
        /// Follows the same online and local-player pattern as SetSignData, but changes no stored
        /// state, so a ball reset is never saved.
        /// </summary>
        public void ResetBall(PlayerScript player) {
            if (StageScript.Instance.IsOnline) {
                OnDataChange?.Invoke(new BallData());
                if (player == StageScript.Instance.LocalPlayer) {
                    StageScript.Instance.NetworkLogic.SendResetBall(player, this);
                }
            } else {
                OnDataChange?.Invoke(new BallData());
            }
        }

        public void SetFlagData(PlayerScript player, FlagDefinition flag) {
            if (StageScript.Instance.IsOnline) {
                _SetFlagData(flag);
                if (player == StageScript.Instance.LocalPlayer) {
                    StageScript.Instance.NetworkLogic.SendSetFlagData(player, this, flag);
                }
            } else {
                _SetFlagData(flag);
            }
        }
        /// <summary>
        /// Same reuse-or-replace rule as _SetSignData, applied to FlagData.
        /// </summary>
        void _SetFlagData(FlagDefinition flag) {
            var data = decorationData as FlagData;
            if (data == null) {
                data = new FlagData();
                decorationData = data;
            }

            data.Flag = flag;

            OnDataChange?.Invoke(data);
        }

        public void SetPlanterData(PlayerScript player, FarmItemDefinition shopItem) {
            if (StageScript.Instance.IsOnline) {
                _SetPlanterData(shopItem);
                // send update
                if (player == StageScript.Instance.LocalPlayer) {
                    StageScript.Instance.NetworkLogic.SendSetPlanterData(player, this, shopItem);
                }
            } else {
                _SetPlanterData(shopItem);
            }
        }

        /// <summary>
        /// Same reuse-or-replace rule as _SetSignData. This is also the path the constructor uses
        /// to set the default planter item.
        /// </summary>
        void _SetPlanterData(FarmItemDefinition shopItem) {
            var data = decorationData as PlanterData;
            if (data == null) {
                data = new PlanterData();
                decorationData = data;
            }

            data.Item = shopItem;

            OnDataChange?.Invoke(data);
        }

        /// <summary>
        /// The identity and serialized gamer data come from the acting player's selection, and the
        /// time comes from this machine's local clock. Only textId is passed to SendSignGuestBook.
        /// </summary>
        public void SignGuestbook(PlayerScript player, int textId) {
            var uniqueId = player.PlayerSelection.Gamer.UniqueId;
            var gamerData = PlatformInterface.Instance.WriteGamer(player.PlayerSelection.Gamer);
            var time = DateTime.Now;

            if (StageScript.Instance.IsOnline) {
                _SignGuestbook(uniqueId, gamerData, time, textId);

                // send update
                if (player == StageScript.Instance.LocalPlayer) {
                    StageScript.Instance.NetworkLogic.SendSignGuestBook(player, this, textId);
                }
            } else {
                _SignGuestbook(uniqueId, gamerData, time, textId);
            }
        }

        /// <summary>
        /// Same reuse-or-replace rule as the other helpers, then it replaces this visitor's earlier
        /// entry.
        /// </summary>
        private void _SignGuestbook(string uniqueId, string gamerData, DateTime time, int textId) {
            var data = decorationData as GuestBookData;
            if (data == null) {
                data = new GuestBookData();
                decorationData = data;
            }
            //remove entry from the same person
            for (var i = 0; i < data.Entries.Count; i++) {
                if (data.Entries[i].UniqueId == uniqueId) {
                    data.Entries.RemoveAt(i);
                    break;
                }
            }
            data.Entries.Add(new GuestBookData.GuestBookEntry(uniqueId, gamerData, textId, time));
            OnDataChange?.Invoke(data);
        }

        /// <summary>
        /// Dialog types act only when openDialogs is true; Ball and both gesture types act only
        /// when performWork is true. Returns true only if something was done, and any other
        /// interaction type returns false.
        /// </summary>
        public bool Interact(LocalPlayerScript player, bool performWork, bool openDialogs) {
            switch (Definition.Interaction) {
                case DecorationDefinition.DecorationInteractionTypes.Sign:
                    if (openDialogs) {
                        player.Busy(LocalPlayerScript.BusyStates.Dialog);
                        // The player is marked busy in the Dialog state at once, while the panel
                        // itself is pushed one frame later inside the coroutine.
                        player.StartCoroutine(Lorrevia.Utils.Coroutines.DelayOneFrame(() => {
                            var go = PanelManager.Instance.Push("UI/Game/SignEdit");
                            var p = go.GetComponent<SignEditPanel>();
                            p.SetDecoration(this, player);
                        }));
                        return true;
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.Flag:
                    if (openDialogs) {
                        player.Busy(LocalPlayerScript.BusyStates.Dialog);
                        player.StartCoroutine(Lorrevia.Utils.Coroutines.DelayOneFrame(() => {
                            var go = PanelManager.Instance.Push("UI/Game/FlagEdit");
                            var p = go.GetComponent<FlagEditPanel>();
                            p.SetDecoration(this, player);
                        }));
                        return true;
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.Planter:
                    if (openDialogs) {
                        player.Busy(LocalPlayerScript.BusyStates.Dialog);
                        player.StartCoroutine(Lorrevia.Utils.Coroutines.DelayOneFrame(() => {
                            var go = PanelManager.Instance.Push("UI/Game/PlanterEdit");
                            var p = go.GetComponent<PlanterEditPanel>();
                            p.SetDecoration(this, player);
                        }));
                        return true;
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.Ball:
                    if (performWork) {
                        ResetBall(player);
                        return true;
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.GestureSlotted:
                case DecorationDefinition.DecorationInteractionTypes.Gesture:
                    if (performWork) {
                        player.StartDecorationGesture(this);
                        return true;
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.GuestBook:
                    if (openDialogs) {
                        player.Busy(LocalPlayerScript.BusyStates.Dialog);
                        player.StartCoroutine(Lorrevia.Utils.Coroutines.DelayOneFrame(() => {
                            var go = PanelManager.Instance.Push("UI/Game/GuestBook");
                            var p = go.GetComponent<GuestBookPanel>();
                            p.SetDecoration(this, player);
                        }));
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// These keys are added to the base building's JSON object, and each one is written only
        /// when its payload is present.
        /// </summary>
        const string JSON_SIGNID = "sign_id";
        const string JSON_FLAGID = "flag_id";
        const string JSON_PLANTERID = "planter_id";
        const string JSON_GUESTBOOK = "guestbook";

        /// <summary>
        /// Sign, flag and planter payloads are stored by FullId. A guest book is written only if it
        /// has entries, so an empty book and a missing item both leave their key out.
        /// </summary>
        public override JObject ToJson() {
            var result = base.ToJson();
            switch (Definition.Interaction) {
                case DecorationDefinition.DecorationInteractionTypes.Sign:
                    var sign = SignContents;
                    if (sign != null && sign.Item != null) {
                        result.Add(JSON_SIGNID, sign.Item.FullId);
                    }
                    break;
                case DecorationDefinition.DecorationInteractionTypes.Flag:
                    var flag = FlagContents;
                    if (flag != null && flag.Flag != null) {
                        result.Add(JSON_FLAGID, flag.Flag.FullId);
                    }
                    break;
                case DecorationDefinition.DecorationInteractionTypes.Planter:
                    var planter = PlanterContents;
                    if (planter != null && planter.Item != null) {
                        result.Add(JSON_PLANTERID, planter.Item.FullId);
                    }
                    break;
                case DecorationDefinition.DecorationInteractionTypes.GuestBook:
                    var gb = GuestBookContents;
                    if (gb != null && gb.Entries.Count > 0) {
                        result.Add(JSON_GUESTBOOK, gb.ToJson());
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// After the base fields, each payload type writes a presence boolean followed by the
        /// FullIdHash, which FromBinary reads back with ReadInt32, or by the guest book block. Ball
        /// and gesture types write nothing extra. An empty guest book is written as false.
        /// </summary>
        public override void ToBinary(BinaryWriter writer) {
            base.ToBinary(writer);
            switch (Definition.Interaction) {
                case DecorationDefinition.DecorationInteractionTypes.Sign:
                    var sign = SignContents;
                    if (sign != null && sign.Item != null) {
                        writer.Write(true);
                        writer.Write(sign.Item.FullIdHash);
                    } else {
                        writer.Write(false);
                    }

                    break;

                case DecorationDefinition.DecorationInteractionTypes.Flag:
                    var flag = FlagContents;
                    if (flag != null && flag.Flag != null) {
                        writer.Write(true);
                        writer.Write(flag.Flag.FullIdHash);
                    } else {
                        writer.Write(false);
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.Planter:
                    var planter = PlanterContents;
                    if (planter != null && planter.Item != null) {
                        writer.Write(true);
                        writer.Write(planter.Item.FullIdHash);
                    } else {
                        writer.Write(false);
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.GuestBook:
                    var gb = GuestBookContents;
                    if (gb != null && gb.Entries.Count > 0) {
                        writer.Write(true);
                        gb.Write(writer);
                    } else {
                        writer.Write(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// The switch reads Definition, so base.FromJson must have set it first. An id that is
        /// missing or does not resolve leaves decorationData as it was, and the method still
        /// returns true.
        /// </summary>
        public override bool FromJson(JObject json) {
            if (!base.FromJson(json)) return false;

            switch (Definition.Interaction) {
                case DecorationDefinition.DecorationInteractionTypes.Sign:
                    var signId = JsonHelper.GetAttribute(json, JSON_SIGNID, String.Empty);
                    var signItem = ShopManager.GetFarmItem(signId);
                    if (signItem != null) {
                        var data = new SignData();
                        data.Item = signItem;
                        decorationData = data;
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.Flag:
                    var flagId = JsonHelper.GetAttribute(json, JSON_FLAGID, String.Empty);
                    var flagItem = ShopManager.GetFlag(flagId);
                    if (flagItem != null) {
                        var data = new FlagData();
                        data.Flag = flagItem;
                        decorationData = data;
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.Planter:
                    var planterId = JsonHelper.GetAttribute(json, JSON_PLANTERID, String.Empty);
                    var plantItem = ShopManager.GetFarmItem(planterId);
                    if (plantItem != null) {
                        var data = new PlanterData();
                        data.Item = plantItem;
                        decorationData = data;
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.GuestBook:
                    var gb = json.GetValue(JSON_GUESTBOOK) as JObject;
                    if (gb != null) {
                        // GuestBookData.FromJson never returns null for a non-null object, so a
                        // present key always installs a book, even an empty one.
                        decorationData = GuestBookData.FromJson(gb);
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Must read in the same order that ToBinary writes. The hash is consumed even when its
        /// lookup fails, which keeps the stream aligned for whatever follows.
        /// </summary>
        public override void FromBinary(BinaryReader reader) {
            base.FromBinary(reader);

            switch (Definition.Interaction) {
                case DecorationDefinition.DecorationInteractionTypes.Sign:
                    var isSet = reader.ReadBoolean();
                    if (isSet) {
                        var item = ShopManager.GetFarmItemByHash(reader.ReadInt32());
                        if (item != null) {
                            var data = new SignData();
                            data.Item = item;
                            decorationData = data;
                        }
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.Flag:
                    var hasFlag = reader.ReadBoolean();
                    if (hasFlag) {
                        var flag = ShopManager.GetFlagByHash(reader.ReadInt32());
                        if (flag != null) {
                            var data = new FlagData();
                            data.Flag = flag;
                            decorationData = data;
                        }
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.Planter:
                    var hasPlanter = reader.ReadBoolean();
                    if (hasPlanter) {
                        var item = ShopManager.GetFarmItemByHash(reader.ReadInt32());
                        if (item != null) {
                            var data = new PlanterData();
                            data.Item = item;
                            decorationData = data;
                        }
                    }
                    break;

                case DecorationDefinition.DecorationInteractionTypes.GuestBook:
                    var hasGb = reader.ReadBoolean();
                    if (hasGb) {
                        var data = new GuestBookData();
                        data.Read(reader);
                        decorationData = data;
                    }
                    break;
            }
        }

        /// <summary>
        /// Each tile the decoration covers gets its own DecorationTileContents pointing back at
        /// this building.
        /// </summary>
        public override BaseBuildingTileContents CreateTile(FarmTile tile) {
            return new DecorationTileContents(this, tile);
        }
    }
}
