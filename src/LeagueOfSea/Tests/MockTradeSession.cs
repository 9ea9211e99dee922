/*
 * Models a two-player trade in memory: each player's inventory, the offer each one stages, and a
 * session whose State field decides which calls succeed. Calls are expected in this order:
 * TrySendInvitation, then RespondToInvitation, then any number of TryStageCurrency, TryStageItem
 * and ToggleConfirm calls, and finally ExecuteAtomicSwap once both players have confirmed. Every
 * staging change goes through RevokeConfirmations, so editing either offer clears both
 * confirmations. Rule violations return false with a reason string. Distance or solvency failures
 * at swap time call Cancel, which also wipes both offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LeagueOfSea.Tests
{
    /// <summary>
    /// Represents a slot in a player's staged trade panel.
    /// </summary>
    [Serializable]
    public class MockTradeSlot
    {
        /// <summary>
        /// Position of the slot in the panel. TryStageItem accepts 0 to MaxSlots - 1 and uses this
        /// value as the key for replacing or removing a slot.
        /// </summary>
        public int SlotIndex;
        public string ItemKey;
        public string ItemDisplayName;
        /// <summary>
        /// TryStageItem only stores positive values here. IsEmpty treats a slot with zero or less
        /// as contributing nothing.
        /// </summary>
        public long Quantity;

        public MockTradeSlot(int slotIndex, string itemKey, string itemDisplayName, long quantity)
        {
            SlotIndex = slotIndex;
            ItemKey = itemKey;
            ItemDisplayName = itemDisplayName;
            Quantity = quantity;
        }

        /// <summary>
        /// Copies field by field; the fields are a value type, strings and a long, so the copy can
        /// be changed without touching the original.
        /// </summary>
        public MockTradeSlot Clone()
        {
            return new MockTradeSlot(SlotIndex, ItemKey, ItemDisplayName, Quantity);
        }
    }

    /// <summary>
    /// Represents a player's staged trade panel offer.
    /// </summary>
    [Serializable]
    public class MockTradeOffer
    {
        /// <summary>
        /// Upper bound for slot indexes, checked by TryStageItem. Slots are stored sparsely by
        /// index, so the list can hold fewer entries than this.
        /// </summary>
        public const int MaxSlots = 8;

        public long Gold;
        public long Pearl;
        public List<MockTradeSlot> Slots = new List<MockTradeSlot>();

        /// <summary>
        /// An offer with no currency and only non-positive slot quantities counts as empty; a null
        /// Slots list is tolerated. For example, Gold 0, Pearl 0 and one slot with Quantity 0 is
        /// empty. ToggleConfirm rejects confirmation when both offers are empty.
        /// </summary>
        public bool IsEmpty => Gold == 0 && Pearl == 0 && (Slots == null || !Slots.Any() || Slots.All(s => s.Quantity <= 0));

        /// <summary>
        /// Deep copy: each slot is cloned, so editing a slot in the clone leaves this offer
        /// unchanged. Unlike IsEmpty, this iterates Slots directly and so expects a non-null list.
        /// </summary>
        public MockTradeOffer Clone()
        {
            var clone = new MockTradeOffer { Gold = Gold, Pearl = Pearl, Slots = new List<MockTradeSlot>() };
            foreach (var s in Slots)
            {
                clone.Slots.Add(s.Clone());
            }
            return clone;
        }
    }

    /// <summary>
    /// Represents a player's inventory state in-memory.
    /// </summary>
    [Serializable]
    public class MockPlayerInventory
    {
        /// <summary>
        /// TrySendInvitation compares this value to reject a player trading with themselves.
        /// </summary>
        public uint NetId;
        public string PlayerName;
        /// <summary>
        /// TrySendInvitation only accepts a target whose Tag is exactly "Enemy" and whose IsAlive
        /// is true. With the defaults, a new inventory is a valid target.
        /// </summary>
        public string Tag = "Enemy";
        public bool IsAlive = true;
        /// <summary>
        /// The two players' positions are compared against MaxTradeDistance at invitation, at
        /// acceptance and at swap time.
        /// </summary>
        public Vector2 Position;

        // Money & Currency
        public long Gold;
        /// <summary>
        /// Besides trading, Pearl pays for tickets in TryPurchaseTradeItem.
        /// </summary>
        public long Pearl;

        // Specific Items
        public long TradeItem;
        public long Gunpowder;
        public long Armor;
        public long SpeedStone;
        public long Rocket;
        public long Hollowball;
        public long Eliteball;
        public long Woodharpoon;

        // Dynamic Custom Items registry
        public Dictionary<string, long> CustomItems = new Dictionary<string, long>();

        /// <summary>
        /// Maps the fixed keys to their fields and sends any other key to CustomItems, where a
        /// missing key reads as 0 instead of throwing. Matching is case-sensitive, so "gold" is
        /// looked up in CustomItems, not in Gold.
        /// </summary>
        public long GetItemCount(string itemKey)
        {
            switch (itemKey)
            {
                case "Gold": return Gold;
                case "Pearl": return Pearl;
                case "TradeItem": return TradeItem;
                case "Gunpowder": return Gunpowder;
                case "Armor": return Armor;
                case "SpeedStone": return SpeedStone;
                case "Rocket": return Rocket;
                case "Hollowball": return Hollowball;
                case "Eliteball": return Eliteball;
                case "Woodharpoon": return Woodharpoon;
                default:
                    return CustomItems.TryGetValue(itemKey, out long custom) ? custom : 0;
            }
        }

        /// <summary>
        /// Mirror of GetItemCount. Any key outside the fixed list creates or overwrites a
        /// CustomItems entry, so writing an unlisted key always succeeds and adds a new item.
        /// </summary>
        public void SetItemCount(string itemKey, long count)
        {
            switch (itemKey)
            {
                case "Gold": Gold = count; break;
                case "Pearl": Pearl = count; break;
                case "TradeItem": TradeItem = count; break;
                case "Gunpowder": Gunpowder = count; break;
                case "Armor": Armor = count; break;
                case "SpeedStone": SpeedStone = count; break;
                case "Rocket": Rocket = count; break;
                case "Hollowball": Hollowball = count; break;
                case "Eliteball": Eliteball = count; break;
                case "Woodharpoon": Woodharpoon = count; break;
                default:
                    CustomItems[itemKey] = count;
                    break;
            }
        }
    }

    /// <summary>
    /// Represents the trade session state machine, validating trade rules in memory.
    /// </summary>
    public class MockTradeSession
    {
        /// <summary>
        /// A fresh GUID string for each session instance.
        /// </summary>
        public string SessionId = Guid.NewGuid().ToString();
        /// <summary>
        /// TrySendInvitation sets these two: A is the inviter and B the target. Later methods
        /// dereference both, so a successful invitation must come first.
        /// </summary>
        public MockPlayerInventory PlayerA;
        public MockPlayerInventory PlayerB;

        /// <summary>
        /// Each player's staged offer. Staging replaces their contents, Cancel clears them, and
        /// completion leaves them as they are.
        /// </summary>
        public MockTradeOffer OfferA = new MockTradeOffer();
        public MockTradeOffer OfferB = new MockTradeOffer();

        /// <summary>
        /// ToggleConfirm sets these flags and combines them into State. RevokeConfirmations and
        /// Cancel reset both.
        /// </summary>
        public bool ConfirmedA = false;
        public bool ConfirmedB = false;

        /// <summary>
        /// Holds the default TradeSessionState value until TrySendInvitation sets
        /// InvitationPending.
        /// </summary>
        public TradeSessionState State;
        public string CancellationReason = "";

        /// <summary>
        /// Largest allowed distance between the two positions. Each check adds 0.00001 as a
        /// tolerance, so a distance at the limit still passes despite float rounding.
        /// </summary>
        public float MaxTradeDistance = 0.08f;
        public float InvitationTimeoutSec = 20f;
        public float CountdownSec = 2f;

        // Anti-Abuse variables
        public int RapidClickAcceptCounter = 0;
        /// <summary>
        /// Incremented on every ToggleConfirm call, rejected ones included, because the increment
        /// comes before the state check.
        /// </summary>
        public int RapidClickConfirmCounter = 0;

        /// <summary>
        /// Attempts to purchase a trade ticket using Pearl.
        /// </summary>
        public static bool TryPurchaseTradeItem(MockPlayerInventory buyer, out string failureReason)
        {
            // A ticket costs 10000 Pearl, and exactly 10000 is enough because only a smaller
            // balance fails. For example, Pearl 10000 drops to 0 and TradeItem rises by 1.
            if (buyer.Pearl < 10000)
            {
                failureReason = "Yetersiz inci! Ticaret bileti 10,000 İnci gerektirir.";
                return false;
            }

            buyer.Pearl -= 10000;
            buyer.TradeItem += 1;
            failureReason = "";
            return true;
        }

        /// <summary>
        /// Sends a trade invitation to another player. Requires the sender to hold a TradeItem ticket.
        /// </summary>
        public bool TrySendInvitation(MockPlayerInventory sender, MockPlayerInventory target, out string reason)
        {
            // The ticket is checked here but not consumed; TradeItem stays unchanged on success.
            if (sender.TradeItem <= 0)
            {
                reason = "Ticaret biletiniz yok!";
                return false;
            }

            if (target == null)
            {
                reason = "Hedef oyuncu seçilmedi!";
                return false;
            }

            // Players are matched by NetId, so two inventory objects with the same NetId count as
            // the same player.
            if (target.NetId == sender.NetId)
            {
                reason = "Kendinizle ticaret yapamazsınız!";
                return false;
            }

            if (target.Tag != "Enemy" || !target.IsAlive)
            {
                reason = "Hedef geçerli bir oyuncu gemisi değil veya batmış!";
                return false;
            }

            // Example: with MaxTradeDistance 0.08, the limit becomes 0.08001, so a distance of
            // 0.080005 passes and 0.0801 fails.
            float dist = Vector2.Distance(sender.Position, target.Position);
            if (dist > MaxTradeDistance + 0.00001f)
            {
                reason = $"Hedef gemi ticaret mesafesi dışında (Mesafe: {dist:F4} > {MaxTradeDistance})!";
                return false;
            }

            // Players and state are bound only on success; a failed invitation leaves every
            // session field as it was.
            PlayerA = sender;
            PlayerB = target;
            State = TradeSessionState.InvitationPending;
            reason = "";
            return true;
        }

        /// <summary>
        /// Target player responds to invitation. Counts every response click.
        /// </summary>
        public bool RespondToInvitation(bool accept, out string reason)
        {
            // Incremented on every response, even when the state check below rejects it.
            RapidClickAcceptCounter++;

            // A response is accepted both while the invitation is pending and while its prompt is
            // displayed.
            if (State != TradeSessionState.InvitationPending && State != TradeSessionState.PromptDisplayed)
            {
                reason = "Bekleyen geçerli bir davet yok!";
                return false;
            }

            // Declining cancels the session and returns false, the same as a failure; only the
            // reason string tells a decline apart from a rejection.
            if (!accept)
            {
                State = TradeSessionState.Cancelled;
                CancellationReason = "Davet reddedildi.";
                reason = CancellationReason;
                return false;
            }

            // Distance is checked again because the ships may have moved since the invitation;
            // being out of range now cancels the session instead of only failing.
            float dist = Vector2.Distance(PlayerA.Position, PlayerB.Position);
            if (dist > MaxTradeDistance + 0.00001f)
            {
                State = TradeSessionState.Cancelled;
                CancellationReason = "Gemi ticaret menzilinden çıktı.";
                reason = CancellationReason;
                return false;
            }

            State = TradeSessionState.ActiveStaging;
            reason = "";
            return true;
        }

        /// <summary>
        /// Stages a currency amount on the local trading panel.
        /// Ensures the amount cannot exceed the actual inventory balance.
        /// </summary>
        public bool TryStageCurrency(bool isPlayerA, long gold, long pearl, out string reason)
        {
            // Staging is allowed while one player has confirmed, and the RevokeConfirmations call
            // below drops that confirmation. MutuallyConfirmed is excluded, so offers are frozen
            // once both players have confirmed.
            if (State != TradeSessionState.ActiveStaging && State != TradeSessionState.PlayerAConfirmed && State != TradeSessionState.PlayerBConfirmed)
            {
                reason = "Aktif ticaret aşamasında değilsiniz.";
                return false;
            }

            if (gold < 0 || pearl < 0)
            {
                reason = "Para birimleri negatif olamaz!";
                return false;
            }

            // Checks only the current balance. Balances can change before the swap, so
            // ExecuteAtomicSwap checks solvency again.
            var inventory = isPlayerA ? PlayerA : PlayerB;
            if (gold > inventory.Gold)
            {
                reason = "Teklif edilen altın envanterdeki miktarı aşıyor!";
                return false;
            }
            if (pearl > inventory.Pearl)
            {
                reason = "Teklif edilen inci envanterdeki miktarı aşıyor!";
                return false;
            }

            var offer = isPlayerA ? OfferA : OfferB;
            // The new amounts replace the previous ones instead of being added to them.
            offer.Gold = gold;
            offer.Pearl = pearl;
            // Confirmations are reset even when the amounts did not change.
            RevokeConfirmations("Teklif güncellendi.");
            reason = "";
            return true;
        }

        /// <summary>
        /// Stages an item slot contribution on local trading panel.
        /// Ensures the total staged across all slots doesn't exceed the owned amount.
        /// </summary>
        public bool TryStageItem(bool isPlayerA, int slotIndex, string itemKey, string displayName, long quantity, out string reason)
        {
            if (State != TradeSessionState.ActiveStaging && State != TradeSessionState.PlayerAConfirmed && State != TradeSessionState.PlayerBConfirmed)
            {
                reason = "Aktif ticaret aşamasında değilsiniz.";
                return false;
            }

            if (slotIndex < 0 || slotIndex >= MockTradeOffer.MaxSlots)
            {
                reason = $"Slot indeksi 0 ile {MockTradeOffer.MaxSlots - 1} arasında olmalıdır!";
                return false;
            }

            // Zero is allowed and means "clear this slot".
            if (quantity < 0)
            {
                reason = "Miktar negatif olamaz!";
                return false;
            }

            var inventory = isPlayerA ? PlayerA : PlayerB;
            var offer = isPlayerA ? OfferA : OfferB;

            long ownedTotal = inventory.GetItemCount(itemKey);
            // Adds up the same item staged in other slots, so splitting a stack across slots
            // cannot exceed what the player owns. Example: owning 5 Rocket with 3 in slot 0,
            // staging 3 in slot 1 gives 3 + 3 = 6 > 5 and fails, while re-staging slot 0 to 5
            // ignores its old 3 and passes.
            long stagedTotalExcludingSlot = offer.Slots.Where(s => s.SlotIndex != slotIndex && s.ItemKey == itemKey).Sum(s => s.Quantity);

            if (quantity + stagedTotalExcludingSlot > ownedTotal)
            {
                reason = $"Envanterinizde yeterli '{itemKey}' yok! (Sahip: {ownedTotal}, Teklif Edilen: {quantity + stagedTotalExcludingSlot})";
                return false;
            }

            // Slot indexes stay unique within an offer because an existing slot is updated in
            // place, never added a second time.
            var existingSlot = offer.Slots.FirstOrDefault(s => s.SlotIndex == slotIndex);
            if (existingSlot != null)
            {
                if (quantity == 0)
                {
                    offer.Slots.Remove(existingSlot);
                }
                else
                {
                    // A slot may switch to a different item here. The check above used the new
                    // key, so the old item's staged total simply loses this slot.
                    existingSlot.ItemKey = itemKey;
                    existingSlot.ItemDisplayName = displayName;
                    existingSlot.Quantity = quantity;
                }
            }
            else if (quantity > 0)
            {
                // A zero quantity for an unused slot adds nothing, but confirmations are still
                // revoked below.
                offer.Slots.Add(new MockTradeSlot(slotIndex, itemKey, displayName, quantity));
            }

            RevokeConfirmations("Teklif öğeleri güncellendi.");
            reason = "";
            return true;
        }

        /// <summary>
        /// Revokes confirmations when an offer is modified.
        /// </summary>
        public void RevokeConfirmations(string reason)
        {
            // Both flags are always cleared. State only falls back to ActiveStaging from a
            // confirmed state, so in other states, such as Cancelled or Completed, State stays
            // unchanged.
            ConfirmedA = false;
            ConfirmedB = false;
            if (State == TradeSessionState.PlayerAConfirmed || State == TradeSessionState.PlayerBConfirmed || State == TradeSessionState.MutuallyConfirmed)
            {
                State = TradeSessionState.ActiveStaging;
            }
        }

        /// <summary>
        /// Toggles a player's confirmation status.
        /// </summary>
        public bool ToggleConfirm(bool isPlayerA, bool confirm, out string reason)
        {
            // Counts every confirm click, rejected ones included.
            RapidClickConfirmCounter++;

            // MutuallyConfirmed is not in this list, so once both players have confirmed, neither
            // can withdraw through this method.
            if (State != TradeSessionState.ActiveStaging && State != TradeSessionState.PlayerAConfirmed && State != TradeSessionState.PlayerBConfirmed)
            {
                reason = "Ticaret onaylanabilir durumda değil.";
                return false;
            }

            // Blocks only when both sides are empty, so a one-sided offer can still be confirmed.
            if (OfferA.IsEmpty && OfferB.IsEmpty)
            {
                reason = "Boş ticaret teklifleri onaylanamaz!";
                return false;
            }

            if (isPlayerA) ConfirmedA = confirm;
            else ConfirmedB = confirm;

            // Example: with ConfirmedA true, B confirming gives MutuallyConfirmed; A withdrawing
            // from PlayerAConfirmed returns the session to ActiveStaging.
            if (ConfirmedA && ConfirmedB)
            {
                State = TradeSessionState.MutuallyConfirmed;
            }
            else if (ConfirmedA)
            {
                State = TradeSessionState.PlayerAConfirmed;
            }
            else if (ConfirmedB)
            {
                State = TradeSessionState.PlayerBConfirmed;
            }
            else
            {
                State = TradeSessionState.ActiveStaging;
            }

            reason = "";
            return true;
        }

        /// <summary>
        /// Executes the swap directly after verifying distance and solvency.
        /// </summary>
        public bool ExecuteAtomicSwap(out string failureReason)
        {
            // ExecutionCountdown is also accepted. CountdownSec is not read here, so the caller
            // decides when this runs.
            if (State != TradeSessionState.MutuallyConfirmed && State != TradeSessionState.ExecutionCountdown)
            {
                failureReason = "Her iki oyuncu da henüz onaylamadı.";
                return false;
            }

            // The range check is repeated at execution time, and failing it cancels the session
            // and wipes both offers.
            float dist = Vector2.Distance(PlayerA.Position, PlayerB.Position);
            if (dist > MaxTradeDistance + 0.00001f)
            {
                Cancel("Mesafe aşıldı! Takas iptal edildi.");
                failureReason = "Mesafe aşıldı.";
                return false;
            }

            // Verify solvency
            if (PlayerA.Gold < OfferA.Gold || PlayerA.Pearl < OfferA.Pearl)
            {
                Cancel("Oyuncu A yetersiz bakiye.");
                failureReason = "Oyuncu A solvency hatası.";
                return false;
            }
            if (PlayerB.Gold < OfferB.Gold || PlayerB.Pearl < OfferB.Pearl)
            {
                Cancel("Oyuncu B yetersiz bakiye.");
                failureReason = "Oyuncu B solvency hatası.";
                return false;
            }

            // Totals each key across the offer, seeded with Gold and Pearl so the check below
            // covers currency too. Slots holding the same item are added together; for example,
            // Rocket 2 in slot 0 and 3 in slot 4 require 5 Rocket.
            var totalA = new Dictionary<string, long> { ["Gold"] = OfferA.Gold, ["Pearl"] = OfferA.Pearl };
            foreach (var s in OfferA.Slots)
            {
                if (s.Quantity > 0)
                {
                    if (!totalA.ContainsKey(s.ItemKey)) totalA[s.ItemKey] = 0;
                    totalA[s.ItemKey] += s.Quantity;
                }
            }

            foreach (var kv in totalA)
            {
                // Uses GetItemCount, so a custom key the player does not hold reads as 0 and fails
                // as soon as anything of it is offered.
                if (PlayerA.GetItemCount(kv.Key) < kv.Value)
                {
                    Cancel($"Oyuncu A yetersiz '{kv.Key}'!");
                    failureReason = $"Oyuncu A solvency hatası: {kv.Key}";
                    return false;
                }
            }

            // Same aggregation and check for player B, run only after A has passed.
            var totalB = new Dictionary<string, long> { ["Gold"] = OfferB.Gold, ["Pearl"] = OfferB.Pearl };
            foreach (var s in OfferB.Slots)
            {
                if (s.Quantity > 0)
                {
                    if (!totalB.ContainsKey(s.ItemKey)) totalB[s.ItemKey] = 0;
                    totalB[s.ItemKey] += s.Quantity;
                }
            }

            foreach (var kv in totalB)
            {
                if (PlayerB.GetItemCount(kv.Key) < kv.Value)
                {
                    Cancel($"Oyuncu B yetersiz '{kv.Key}'!");
                    failureReason = $"Oyuncu B solvency hatası: {kv.Key}";
                    return false;
                }
            }

            // Execute
            PlayerA.Gold -= OfferA.Gold;
            PlayerA.Pearl -= OfferA.Pearl;
            PlayerB.Gold -= OfferB.Gold;
            PlayerB.Pearl -= OfferB.Pearl;

            // Debits are applied before credits, so each player ends with their balance, minus
            // their own offer, plus the partner's offer.
            PlayerA.Gold += OfferB.Gold;
            PlayerA.Pearl += OfferB.Pearl;
            PlayerB.Gold += OfferA.Gold;
            PlayerB.Pearl += OfferA.Pearl;

            foreach (var s in OfferA.Slots)
            {
                // Every slot is applied, and a zero quantity leaves the counts unchanged.
                // SetItemCount writes unlisted keys into CustomItems, so the receiver gains an
                // entry for any new custom item.
                PlayerA.SetItemCount(s.ItemKey, PlayerA.GetItemCount(s.ItemKey) - s.Quantity);
                PlayerB.SetItemCount(s.ItemKey, PlayerB.GetItemCount(s.ItemKey) + s.Quantity);
            }

            foreach (var s in OfferB.Slots)
            {
                PlayerB.SetItemCount(s.ItemKey, PlayerB.GetItemCount(s.ItemKey) - s.Quantity);
                PlayerA.SetItemCount(s.ItemKey, PlayerA.GetItemCount(s.ItemKey) + s.Quantity);
            }

            // Unlike Cancel, completion leaves both offers in place.
            State = TradeSessionState.Completed;
            failureReason = "";
            return true;
        }

        /// <summary>
        /// Cancels the trade and clears both offers.
        /// </summary>
        public void Cancel(string reason)
        {
            // Clearing the offers stops a cancelled session from being executed with old amounts,
            // and the Cancelled state blocks further staging and confirming.
            State = TradeSessionState.Cancelled;
            CancellationReason = reason;
            ConfirmedA = false;
            ConfirmedB = false;
            OfferA.Slots.Clear(); OfferA.Gold = 0; OfferA.Pearl = 0;
            OfferB.Slots.Clear(); OfferB.Gold = 0; OfferB.Pearl = 0;
        }
    }
}
