/*
 * Defines the serializable data exchanged in a trade (offered gold, pearls and item entries, plus
 * a snapshot of a player's balances) and static helpers that connect those models to the client's
 * DatabaseController and UI. Callers pick a database with GetClientDatabase. They then read
 * balances through GetItemBalance, turn them into TradeInventorySnapshot JSON with
 * CreateSnapshotJson, and apply changes with ModifyItemBalance. TradeInventorySnapshot mirrors
 * that balance lookup on detached data, so balances can be read and adjusted without touching the
 * database. Item icons come from GetItemSprite, which searches several UI sources and Resources
 * paths and keeps each hit in a static cache that RegisterItemSprite also fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LeagueOfSea.Trade
{
    /// <summary>
    /// One item line inside an offer. [Serializable] lets JsonUtility include its public fields,
    /// and TradeOffer.Clone copies all four fields one by one.
    /// </summary>
    [Serializable]
    public class TradeItemEntry
    {
        public int SlotIndex;
        public string ItemKey;
        public string DisplayName;
        public int Quantity;
    }

    /// <summary>
    /// One side's proposal in a trade. Items starts as an empty list but can be set to null by a
    /// caller or a deserializer, so IsEmpty and Clone both check for null.
    /// </summary>
    [Serializable]
    public class TradeOffer
    {
        public int Gold;
        public int Pearl;
        public List<TradeItemEntry> Items = new List<TradeItemEntry>();

        /// <summary>
        /// True only when no currency and no item entries are offered. A null list counts as no
        /// items, while an entry whose Quantity is 0 still makes the offer non-empty.
        /// </summary>
        public bool IsEmpty() => Gold == 0 && Pearl == 0 && (Items == null || Items.Count == 0);

        /// <summary>
        /// Builds a copy whose list and entries are new objects, so editing the clone's entries
        /// leaves the original unchanged. A null Items becomes an empty list in the copy.
        /// </summary>
        public TradeOffer Clone()
        {
            var clone = new TradeOffer
            {
                Gold = Gold,
                Pearl = Pearl,
                Items = new List<TradeItemEntry>()
            };
            if (Items != null)
            {
                foreach (var i in Items)
                {
                    clone.Items.Add(new TradeItemEntry
                    {
                        SlotIndex = i.SlotIndex,
                        ItemKey = i.ItemKey,
                        DisplayName = i.DisplayName,
                        Quantity = i.Quantity
                    });
                }
            }
            return clone;
        }
    }

    /// <summary>
    /// Key and balance pair stored in TradeInventorySnapshot.Items for items that have no dedicated
    /// field.
    /// </summary>
    [Serializable]
    public class TradeInventoryEntry
    {
        public string Key;
        public long Balance;
    }

    /// <summary>
    /// Detached copy of a player's balances, built by CreateSnapshotJson. Gold, Pearl and TradeItem
    /// have their own fields; every other key lives in Items, which is searched linearly with
    /// case-sensitive key comparison.
    /// </summary>
    [Serializable]
    public class TradeInventorySnapshot
    {
        public long Gold;
        public long Pearl;
        public long TradeItem;
        public List<TradeInventoryEntry> Items = new List<TradeInventoryEntry>();

        /// <summary>
        /// Named keys return their field. Any other key returns the first Items entry with an exact
        /// match, or 0 when none matches or Items is null, so unknown keys read as zero instead of
        /// failing.
        /// </summary>
        public long GetBalance(string key)
        {
            if (key == "Gold") return Gold;
            if (key == "Pearl") return Pearl;
            if (key == "TradeItem") return TradeItem;
            if (Items != null)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].Key == key) return Items[i].Balance;
                }
            }
            return 0;
        }

        /// <summary>
        /// Adds delta to the balance for key and floors the result at zero. For example, Gold 5
        /// with delta -8 gives Max(0, -3) = 0.
        /// </summary>
        public void ModifyBalance(string key, long delta)
        {
            if (key == "Gold")
            {
                Gold = Math.Max(0, Gold + delta);
                return;
            }
            if (key == "Pearl")
            {
                Pearl = Math.Max(0, Pearl + delta);
                return;
            }
            if (key == "TradeItem")
            {
                TradeItem = Math.Max(0, TradeItem + delta);
            }

            // A null list is replaced first so the search and the append below can run.
            if (Items == null) Items = new List<TradeInventoryEntry>();
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Key == key)
                {
                    // Only the first entry with this key is updated; any later entry with the same
                    // key keeps its old balance.
                    Items[i].Balance = Math.Max(0, Items[i].Balance + delta);
                    return;
                }
            }
            // For keys other than TradeItem, a missing key gets a new entry that starts at delta
            // floored at zero: delta 3 creates balance 3, delta -2 creates balance 0.
            Items.Add(new TradeInventoryEntry { Key = key, Balance = key == "TradeItem" ? TradeItem : Math.Max(0, delta) });
        }
    }

    public static class TradeItemHelper
    {
        /// <summary>
        /// Cache filled by RegisterItemSprite and by successful GetItemSprite searches. The
        /// OrdinalIgnoreCase comparer makes "armor" and "Armor" share one slot, and nothing here
        /// ever removes an entry.
        /// </summary>
        private static readonly Dictionary<string, Sprite> _cachedSprites = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Passes straight through to TradeLocalizer.GetItemName, with no fallback of its own.
        /// </summary>
        public static string GetItemDisplayName(string itemKey)
        {
            return TradeLocalizer.GetItemName(itemKey);
        }

        public static void RegisterItemSprite(string itemKey, Sprite sprite)
        {
            // Empty keys and null sprites are ignored, so registration never stores a null.
            // Registering a key again replaces the earlier sprite.
            if (string.IsNullOrEmpty(itemKey) || sprite == null) return;
            _cachedSprites[itemKey] = sprite;
        }

        public static Sprite GetItemSprite(string itemKey)
        {
            if (string.IsNullOrEmpty(itemKey)) return null;
            // A cache hit skips every search below. The null check also rejects a destroyed Unity
            // sprite, because Unity objects compare equal to null once destroyed.
            if (_cachedSprites.TryGetValue(itemKey, out var cached) && cached != null) return cached;

            Sprite found = null;

            // 1) SlotButtons 내 ItemName 검색
            if (CanvasController.Instance != null)
            {
                // First source: slot buttons whose Name matches the key ignoring case. The sprite
                // comes from the Image on the same object, and slots without an Image or sprite
                // are passed over.
                if (CanvasController.Instance.SlotButtons != null)
                {
                    foreach (var slot in CanvasController.Instance.SlotButtons)
                    {
                        if (slot != null && string.Equals(slot.Name, itemKey, StringComparison.OrdinalIgnoreCase))
                        {
                            var img = slot.GetComponent<UnityEngine.UI.Image>();
                            if (img != null && img.sprite != null)
                            {
                                found = img.sprite;
                                break;
                            }
                        }
                    }
                }

                // 2) ItemSprites 딕셔너리 검색
                if (found == null && CanvasController.Instance.ItemSprites != null)
                {
                    // An exact dictionary lookup is tried first. Only if it misses or yields null
                    // does the loop scan every entry with a case-insensitive comparison, which
                    // finds keys stored with different casing.
                    if (CanvasController.Instance.ItemSprites.TryGetValue(itemKey, out var dictSprite) && dictSprite != null)
                    {
                        found = dictSprite;
                    }
                    else
                    {
                        foreach (var kv in CanvasController.Instance.ItemSprites)
                        {
                            if (string.Equals(kv.Key, itemKey, StringComparison.OrdinalIgnoreCase) && kv.Value != null)
                            {
                                found = kv.Value;
                                break;
                            }
                        }
                    }
                }

                // 3) 마켓 UI 검색
                if (found == null && CanvasController.Instance.MarketGO != null)
                {
                    // Passing true includes inactive children, so a hidden market is still
                    // searched. The icon is read from a child named "ItemImage", not from the
                    // ItemInfo object itself.
                    var items = CanvasController.Instance.MarketGO.GetComponentsInChildren<ItemInfo>(true);
                    foreach (var item in items)
                    {
                        if (item != null && string.Equals(item.Name, itemKey, StringComparison.OrdinalIgnoreCase))
                        {
                            var imgTr = item.transform.Find("ItemImage");
                            var img = imgTr != null ? imgTr.GetComponent<UnityEngine.UI.Image>() : null;
                            if (img != null && img.sprite != null)
                            {
                                found = img.sprite;
                                break;
                            }
                        }
                    }
                }

                // 4) 일반 인벤토리 메뉴 등(Cannon, Harpoon, Item) 검색
                if (found == null)
                {
                    // The cannon, harpoon and item menus are searched in that order, and any null
                    // menu is skipped.
                    var menus = new GameObject[] { 
                        CanvasController.Instance.CannonMenuGO, 
                        CanvasController.Instance.HarpoonMenuGO, 
                        CanvasController.Instance.ItemMenuGO 
                    };
                    foreach (var menu in menus)
                    {
                        if (menu == null) continue;
                        var items = menu.GetComponentsInChildren<ItemName>(true);
                        foreach (var item in items)
                        {
                            if (item != null && string.Equals(item.Name, itemKey, StringComparison.OrdinalIgnoreCase))
                            {
                                var img = item.GetComponent<UnityEngine.UI.Image>();
                                if (img != null && img.sprite != null)
                                {
                                    found = img.sprite;
                                    break;
                                }
                            }
                        }
                        // The inner break leaves only the inner loop; this check stops the outer
                        // loop so a match in an earlier menu wins.
                        if (found != null) break;
                    }
                }
            }

            // 5) 리소스 폴더 직접 Load 폴백
            if (found == null)
            {
                // When no UI source matched, loading falls back in this order. Resources.Load is
                // tried on "UI/Items/" plus the key, then LoadSpriteSafe on that same path, then
                // Resources.Load on "UI/" and "PirateMode/UI/", then LoadSpriteSafe on those two.
                // The first non-null result ends the chain.
                found = Resources.Load<Sprite>("UI/Items/" + itemKey);
            }
            if (found == null)
            {
                found = PirateMapArena.LoadSpriteSafe("UI/Items/" + itemKey, itemKey);
            }
            if (found == null)
            {
                found = Resources.Load<Sprite>("UI/" + itemKey);
            }
            if (found == null)
            {
                found = Resources.Load<Sprite>("PirateMode/UI/" + itemKey);
            }
            if (found == null)
            {
                found = PirateMapArena.LoadSpriteSafe("UI/" + itemKey, itemKey);
            }
            if (found == null)
            {
                found = PirateMapArena.LoadSpriteSafe("PirateMode/UI/" + itemKey, itemKey);
            }

            // Only hits are cached, so a key that finds nothing repeats the full search, scene
            // traversals included, on every call.
            if (found != null) _cachedSprites[itemKey] = found;
            return found;
        }

        /// <summary>
        /// Keys written into every snapshot by CreateSnapshotJson, in this order. Each has a case
        /// in GetItemBalance and ModifyItemBalance. RaidMapTicket is handled by those switches but
        /// is not listed here, so snapshots never carry it.
        /// </summary>
        public static readonly string[] TradableItemKeys = new string[]
        {
            "Gunpowder",
            "Armor",
            "SpeedStone",
            "Rocket",
            "PirateTicket",
            "TradeItem",
            "Hollowball",
            "Eliteball",
            "Fireworkball",
            "Healball",
            "Snowball",
            "Woodharpoon",
            "Eliteharpoon",
            "Cannon15I",
            "Cannon30I",
            "Cannon45I",
            "Cannon60I",
            "Cannon75I",
            "Cannon90I"
        };

        /// <summary>
        /// Chooses the database in priority order: the given player's DatabaseController, then the
        /// one on CanvasController.Instance, then the static DatabaseController.Instance, which is
        /// returned as is.
        /// </summary>
        public static DatabaseController GetClientDatabase(Player player = null)
        {
            if (player != null && player.DatabaseController != null) return player.DatabaseController;
            if (CanvasController.Instance != null && CanvasController.Instance.DatabaseController != null) return CanvasController.Instance.DatabaseController;
            return DatabaseController.Instance;
        }

        public static string CreateSnapshotJson(DatabaseController db)
        {
            // A null database yields the empty JSON object "{}" instead of a snapshot.
            if (db == null) return "{}";

            var snapshot = new TradeInventorySnapshot
            {
                Gold = (long)db.Gold,
                Pearl = (long)db.Pearl,
                TradeItem = (long)db.TradeItem,
                Items = new List<TradeInventoryEntry>()
            };

            // Every tradable key gets an entry, even at zero balance. Because TradeItem is in the
            // list, its count appears both in the TradeItem field and as an Items entry.
            foreach (var key in TradableItemKeys)
            {
                snapshot.Items.Add(new TradeInventoryEntry
                {
                    Key = key,
                    Balance = GetItemBalance(db, key)
                });
            }

            // JsonUtility writes the public fields of the [Serializable] snapshot, including the
            // Items list.
            return JsonUtility.ToJson(snapshot);
        }

        /// <summary>
        /// Reads one balance as a long. Unknown keys and a null database return 0, and the cannon
        /// counts are read through an int cast and widened to long on return.
        /// </summary>
        public static long GetItemBalance(DatabaseController db, string itemKey)
        {
            if (db == null) return 0;
            switch (itemKey)
            {
                case "Gold": return (long)db.Gold;
                case "Pearl": return (long)db.Pearl;
                case "Gunpowder": return (long)db.Gunpowder;
                case "Armor": return (long)db.Armor;
                case "SpeedStone": return (long)db.SpeedStone;
                case "Rocket": return (long)db.Rocket;
                case "PirateTicket": return (long)db.PirateTicket;
                case "RaidMapTicket": return (long)db.RaidMapTicket;
                case "TradeItem": return (long)db.TradeItem;
                case "Hollowball": return (long)db.Hollowball;
                case "Eliteball": return (long)db.Eliteball;
                case "Fireworkball": return (long)db.Fireworkball;
                case "Healball": return (long)db.Healball;
                case "Snowball": return (long)db.Snowball;
                case "Woodharpoon": return (long)db.Woodharpoon;
                case "Eliteharpoon": return (long)db.Eliteharpoon;
                case "Cannon15I": return (int)db.Cannon15I;
                case "Cannon30I": return (int)db.Cannon30I;
                case "Cannon45I": return (int)db.Cannon45I;
                case "Cannon60I": return (int)db.Cannon60I;
                case "Cannon75I": return (int)db.Cannon75I;
                case "Cannon90I": return (int)db.Cannon90I;
                default: return 0;
            }
        }

        /// <summary>
        /// Adds delta to the stored value named by itemKey, then passes that field by reference,
        /// with its key and the "PrivateUpdate" label, to db.UpdateValue. Unlike
        /// TradeInventorySnapshot.ModifyBalance, no floor at zero is applied. Unknown keys and a
        /// null database change nothing.
        /// </summary>
        public static void ModifyItemBalance(DatabaseController db, string itemKey, long delta)
        {
            if (db == null) return;

            switch (itemKey)
            {
                case "Gold":
                    db.Gold = (SecureLong)((long)db.Gold + delta);
                    db.UpdateValue(ref db.Gold, "Gold", "PrivateUpdate");
                    break;
                case "Pearl":
                    db.Pearl = (SecureLong)((long)db.Pearl + delta);
                    db.UpdateValue(ref db.Pearl, "Pearl", "PrivateUpdate");
                    break;
                case "Gunpowder":
                    db.Gunpowder = (SecureLong)((long)db.Gunpowder + delta);
                    db.UpdateValue(ref db.Gunpowder, "Gunpowder", "PrivateUpdate");
                    break;
                case "Armor":
                    db.Armor = (SecureLong)((long)db.Armor + delta);
                    db.UpdateValue(ref db.Armor, "Armor", "PrivateUpdate");
                    break;
                case "SpeedStone":
                    db.SpeedStone = (SecureLong)((long)db.SpeedStone + delta);
                    db.UpdateValue(ref db.SpeedStone, "SpeedStone", "PrivateUpdate");
                    break;
                case "Rocket":
                    db.Rocket = (SecureLong)((long)db.Rocket + delta);
                    db.UpdateValue(ref db.Rocket, "Rocket", "PrivateUpdate");
                    break;
                case "PirateTicket":
                    db.PirateTicket = (SecureLong)((long)db.PirateTicket + delta);
                    db.UpdateValue(ref db.PirateTicket, "PirateTicket", "PrivateUpdate");
                    // Ticket changes also rewrite the on-screen counter text, but only when the
                    // canvas and its label exist.
                    if (db.CanvasController != null && db.CanvasController.PirateTicketCountTMP != null)
                        db.CanvasController.PirateTicketCountTMP.text = db.PirateTicket.ToString();
                    break;
                case "RaidMapTicket":
                    db.RaidMapTicket = (SecureLong)((long)db.RaidMapTicket + delta);
                    db.UpdateValue(ref db.RaidMapTicket, "RaidMapTicket", "PrivateUpdate");
                    break;
                case "TradeItem":
                    db.TradeItem = (SecureLong)((long)db.TradeItem + delta);
                    db.UpdateValue(ref db.TradeItem, "TradeItem", "PrivateUpdate");
                    // The trade item counter label is refreshed the same way whenever that label
                    // is present.
                    if (db.CanvasController != null && db.CanvasController.TradeItemCountTMP != null)
                        db.CanvasController.TradeItemCountTMP.text = db.TradeItem.ToString();
                    break;
                case "Hollowball":
                    db.Hollowball = (SecureLong)((long)db.Hollowball + delta);
                    db.UpdateValue(ref db.Hollowball, "Hollowball", "PrivateUpdate");
                    break;
                case "Eliteball":
                    db.Eliteball = (SecureLong)((long)db.Eliteball + delta);
                    db.UpdateValue(ref db.Eliteball, "Eliteball", "PrivateUpdate");
                    break;
                case "Fireworkball":
                    db.Fireworkball = (SecureLong)((long)db.Fireworkball + delta);
                    db.UpdateValue(ref db.Fireworkball, "Fireworkball", "PrivateUpdate");
                    break;
                case "Healball":
                    db.Healball = (SecureLong)((long)db.Healball + delta);
                    db.UpdateValue(ref db.Healball, "Healball", "PrivateUpdate");
                    break;
                case "Snowball":
                    db.Snowball = (SecureLong)((long)db.Snowball + delta);
                    db.UpdateValue(ref db.Snowball, "Snowball", "PrivateUpdate");
                    break;
                case "Woodharpoon":
                    db.Woodharpoon = (SecureLong)((long)db.Woodharpoon + delta);
                    db.UpdateValue(ref db.Woodharpoon, "Woodharpoon", "PrivateUpdate");
                    break;
                case "Eliteharpoon":
                    db.Eliteharpoon = (SecureLong)((long)db.Eliteharpoon + delta);
                    db.UpdateValue(ref db.Eliteharpoon, "Eliteharpoon", "PrivateUpdate");
                    break;
                case "Cannon15I":
                    // Cannon counts are int-backed, so delta is cast to int before the addition.
                    // After the value is stored, the ball controller's UI is refreshed when it
                    // exists.
                    db.Cannon15I = (SecureInt)((int)db.Cannon15I + (int)delta);
                    db.UpdateValue(ref db.Cannon15I, "Cannon15I", "PrivateUpdate");
                    if (db.CanvasController != null && db.CanvasController.BallController != null) db.CanvasController.BallController.RefreshUI();
                    break;
                case "Cannon30I":
                    db.Cannon30I = (SecureInt)((int)db.Cannon30I + (int)delta);
                    db.UpdateValue(ref db.Cannon30I, "Cannon30I", "PrivateUpdate");
                    if (db.CanvasController != null && db.CanvasController.BallController != null) db.CanvasController.BallController.RefreshUI();
                    break;
                case "Cannon45I":
                    db.Cannon45I = (SecureInt)((int)db.Cannon45I + (int)delta);
                    db.UpdateValue(ref db.Cannon45I, "Cannon45I", "PrivateUpdate");
                    if (db.CanvasController != null && db.CanvasController.BallController != null) db.CanvasController.BallController.RefreshUI();
                    break;
                case "Cannon60I":
                    db.Cannon60I = (SecureInt)((int)db.Cannon60I + (int)delta);
                    db.UpdateValue(ref db.Cannon60I, "Cannon60I", "PrivateUpdate");
                    if (db.CanvasController != null && db.CanvasController.BallController != null) db.CanvasController.BallController.RefreshUI();
                    break;
                case "Cannon75I":
                    db.Cannon75I = (SecureInt)((int)db.Cannon75I + (int)delta);
                    db.UpdateValue(ref db.Cannon75I, "Cannon75I", "PrivateUpdate");
                    if (db.CanvasController != null && db.CanvasController.BallController != null) db.CanvasController.BallController.RefreshUI();
                    break;
                case "Cannon90I":
                    db.Cannon90I = (SecureInt)((int)db.Cannon90I + (int)delta);
                    db.UpdateValue(ref db.Cannon90I, "Cannon90I", "PrivateUpdate");
                    if (db.CanvasController != null && db.CanvasController.BallController != null) db.CanvasController.BallController.RefreshUI();
                    break;
            }
        }
    }
}
