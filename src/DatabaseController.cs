/*
 * Holds the local player's saved state on the client and keeps it in step with the web server.
 * LoadPlayerData turns a JSON record into protected fields, corrects the map and design, starts
 * the game and fills many CanvasController labels. Later changes go through UpdateValue, which
 * appends "name:value;" entries to the pending Json buffer and refreshes matching labels. Every
 * 2.5 seconds UpdateDataClient adds the ship position if it moved, puts the player Id in front,
 * AES-encrypts the buffer, sends it as "update_player" and clears it. SwitchCaseUpdate applies
 * prize lists through the same path and can print localized prize messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Text;

public partial class DatabaseController : NetworkBehaviour
{
    /// <summary>
    /// Cached singleton, filled by Awake or lazily by the Instance getter.
    /// </summary>
    private static DatabaseController _instance;
    public AntiCheat AntiCheat;
    /// <summary>
    /// Raw JSON player record; LoadPlayerData parses it, and Start loads it if it was set before
    /// Start ran.
    /// </summary>
    public SecureString Data;
    public CanvasController CanvasController;
    public ServerInfo ServerInfo;

    /// <summary>
    /// Pending update buffer of "name:value;" entries; Start resets it to empty, UpdateJson and
    /// UpdateDataClient append to it, and a successful send clears it.
    /// </summary>
    private SecureString Json;
    /// <summary>
    /// String form of the last position queued for sending; the initial "0,0,0" differs from
    /// Vector3's parenthesized ToString form, so the first tick with a ship always queues a
    /// position.
    /// </summary>
    private SecureString lastposition = "0,0,0";

    #region Synced Dosyalar

    [Header("Player Data")]
    public SecureInt Id;
    public SecureString Name;
    public SecureInt Level;
    public SecureInt LevelPassedCount;
    public SecureString Map;
    public SecureString PreviousMap;
    /// <summary>
    /// Parsed from the record's position string by ParseVector3, so a missing or malformed value
    /// becomes Vector3.zero.
    /// </summary>
    public Vector3 Position;
    public SecureInt Hp;
    public SecureString Design;
    public SecureBool Vip;
    public SecureBool Admin;
    /// <summary>
    /// Comma-separated design names, each followed by a comma, e.g. "IcePearl,"; load turns null
    /// into "" and removes "none".
    /// </summary>
    public string SpecialDesigns;

    [Header("Player Items - 1")]
    public SecureLong Gold;

    public SecureLong Pearl;
    public SecureLong Tp;
    public SecureLong Ep;
    public SecureLong Bp;

    [Header("Player Items - 2")]
    public SecureLong Gunpowder;
    public SecureLong Armor;
    public SecureLong SpeedStone;
    public SecureLong Hollowball;
    public SecureLong Eliteball;
    public SecureLong Fireworkball;
    public SecureLong Healball;
    public SecureLong Snowball;
    public SecureLong Woodharpoon;
    public SecureLong Eliteharpoon;
    public SecureLong Rocket;
    public SecureLong RaidMapTicket;
    public SecureLong PirateTicket;
    public SecureLong TradeItem;

    [Header("Pirate Mode Saved State")]
    public SecureString PrePirateMap;
    public Vector3      PrePiratePosition;
    public SecureInt    PrePirateHp;

    [Header("Player Stats")]
    public SecureLong KilledPlayer;
    public SecureLong KilledNpc;
    public SecureLong PlayerDamage;
    public SecureLong NpcDamage;
    public SecureLong TowerDamage;
    public SecureLong TotalDead;
    public SecureLong EventPoint;

    [Header("Player Info")]
    public string Fleet = "NOFLEET";
    /// <summary>
    /// Vip is derived from this at load: it is set true only when the date is later than the
    /// current UTC time.
    /// </summary>
    public DateTime VipDate;
    public DateTime RegistrationDate;
    public DateTime NicknameChangeDate;
    public DateTime FleetLeftDate;
    /// <summary>
    /// Load replaces null with "", so code reading these strings never sees null after
    /// LoadPlayerData.
    /// </summary>
    public string DailyKilledPlayers;
    public string DailySeizedPlayers;

    [Header("Player Packages Info")]
    public SecureBool StarterPackage;

    [Header("Player Balls Info")]
    public SecureInt Cannon15E;
    public SecureInt Cannon30E;
    public SecureInt Cannon45E;
    public SecureInt Cannon60E;
    public SecureInt Cannon75E;
    public SecureInt Cannon90E;
    public SecureInt Cannon15I;
    public SecureInt Cannon30I;
    public SecureInt Cannon45I;
    public SecureInt Cannon60I;
    public SecureInt Cannon75I;
    public SecureInt Cannon90I;

    [Header("Player Quest Info")]
    public SecureInt ActiveQuestId;
    public SecureBool IsTutorialPassed;
    /// <summary>
    /// LoadPlayerData sets this true whatever the record holds.
    /// </summary>
    public SecureBool EliteShip;

    [Header("Player Chat Info")]
    public string ChatBanMessage;
    public DateTime ChatBanDate;
    public string ChatBanReason;

    [Header("Decks")]
    public int GoldDecks;
    public int EliteDecks;

    public SecureInt Rank;

    // Request Data Control Variables
    private bool _hasLoadedInitialData = false;

    #endregion

    public ClientManager ClientManager;

    private Dictionary<string, (FieldInfo, bool)> syncedFields;

    /// <summary>
    /// Resolves in order: the cached instance, then CanvasController.Instance.DatabaseController,
    /// then a scene search; the first non-null result is cached, and the setter overwrites the
    /// cache directly.
    /// </summary>
    public static DatabaseController Instance
    {
        get
        {
            if (_instance == null)
            {
                if (CanvasController.Instance != null && CanvasController.Instance.DatabaseController != null)
                {
                    _instance = CanvasController.Instance.DatabaseController;
                }
                else
                {
                    _instance = FindObjectOfType<DatabaseController>();
                }
            }

            return _instance;
        }
        set => _instance = value;
    }

    /// <summary>
    /// Claims the singleton if none is cached, or if this object is the local player's, so the
    /// local player's copy replaces an earlier cached one.
    /// </summary>
    private void Awake()
    {
        if (_instance == null || (this.netIdentity != null && this.isLocalPlayer))
            _instance = this;
    }

    /// <summary>
    /// Parses a Vector3 from a string formatted as "(x, y, z)" or "x,y,z".
    /// </summary>
    private Vector3 ParseVector3(string positionString)
    {
        // Example: "(1.5, 2, -3)" is trimmed to "1.5, 2, -3", split into three parts and parsed
        // with invariant culture to (1.5, 2, -3); null, empty, a part count other than three or
        // any non-numeric part gives Vector3.zero.
        if (string.IsNullOrEmpty(positionString))
            return Vector3.zero;

        // Remove parentheses if present
        positionString = positionString.Trim('(', ')', ' ');

        // Split by comma
        string[] parts = positionString.Split(',');

        if (parts.Length == 3)
        {
            if (float.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float x) &&
                float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float y) &&
                float.TryParse(parts[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float z))
            {
                return new Vector3(x, y, z);
            }
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Batch-mode builds return before the reset and the repeating sync, so only interactive
    /// clients run the upload loop.
    /// </summary>
    private void Start()
    {
        // SERVER CONTEXT GUARDRAIL
        if (Application.isBatchMode)
        {
            return;
        }

        // Reset Json Data
        Json = "";
        
        // Loads only if Data was set before Start and LoadPlayerData has not already run, which
        // stops a second load of the same record.
        if (!_hasLoadedInitialData && !string.IsNullOrEmpty(Data))
        {
            LoadPlayerData(); 
        }
        
        // First upload attempt after 2.5 seconds, then every 2.5 seconds for the object's
        // lifetime.
        InvokeRepeating(nameof(UpdateDataClient), 2.5f, 2.5f);
    }

    /// <summary>
    /// Replaces Data and reloads without checking the loaded flag, so each call runs the full load
    /// again, including StartGame.
    /// </summary>
    public void LoadDataFromClient(string data)
    {
        Data = data;
        LoadPlayerData();
    }

    /// <summary>
    /// Populate Controller with received data from web server
    /// </summary>
    public void LoadPlayerData()
    {
        // An empty record returns before the loaded flag is set, so Start may still try a later
        // load.
        if (string.IsNullOrEmpty(Data)) return;
        
        _hasLoadedInitialData = true;

        // Newtonsoft matches JSON keys to PlayerData field names; keys absent from the record
        // leave defaults such as 0, null or DateTime.MinValue.
        var playerData = JsonConvert.DeserializeObject<PlayerData>(Data);

        Id = playerData.Id;
        Name = playerData.Nickname;
        // A level of 0 or below is stored as 1.
        Level = playerData.Level > 0 ? playerData.Level : 1;
        LevelPassedCount = playerData.LevelPassedCount;
        
        // Validate design exists in DesignController, fallback to "Boat" if not
        string designToLoad = playerData.Design;
        // Falls back to "Boat" when the name is empty, or when DesignController is present and
        // does not list it; if DesignController is missing, any non-empty name is kept.
        if (string.IsNullOrEmpty(designToLoad) || 
            (CanvasController != null && CanvasController.DesignController != null && 
             !CanvasController.DesignController.DesignFeaturesDict.ContainsKey(designToLoad)))
        {
            designToLoad = "Boat";
        }
        Design = designToLoad; 

        Hp = playerData.Hp;
        Position = ParseVector3(playerData.Position);

        PreviousMap = playerData.PreviousMap;
        Map = playerData.Map;

        // Restore pre-pirate world if player exited PirateMap instance unexpectedly
        if ((string)Map == "PirateMap")
        {
            // Prefer PrePirateMap checkpoint; fall back to PreviousMap; last resort start
            string prevMapNow = (string)PreviousMap;
            // Example: PrePirateMap empty and PreviousMap "2/3" gives Map "2/3"; if both are empty
            // or "PirateMap", the map becomes "1/1".
            string prePirateMapNow = (string)PrePirateMap;
            if (!string.IsNullOrEmpty(prePirateMapNow) && prePirateMapNow != "PirateMap")
                Map = prePirateMapNow;
            else if (!string.IsNullOrEmpty(prevMapNow) && prevMapNow != "PirateMap")
                Map = prevMapNow;
            else
                Map = "1/1";

            // PreviousMap is set to the corrected map so that it no longer points back at the
            // pirate instance.
            PreviousMap = (string)Map;

            // Position and Hp come from the checkpoint only when it holds a non-zero position and
            // a positive Hp; the queued Map entry is sent by the next UpdateDataClient tick.
            if (PrePiratePosition != Vector3.zero) Position = PrePiratePosition;
            if ((int)PrePirateHp > 0)              Hp = (int)PrePirateHp;

            // Persist corrected world/checkpoint back to server
            UpdateValue(ref Map, nameof(Map), "PrivateUpdate");
        }

        Gold = playerData.Gold;
        Pearl = playerData.Pearl;
        Hollowball = playerData.Hollowball;
        Eliteball = playerData.Eliteball;
        Fireworkball = playerData.Fireworkball;
        Healball = playerData.Healball;
        Snowball = playerData.Snowball;
        Woodharpoon = playerData.Woodharpoon;
        Eliteharpoon = playerData.Eliteharpoon;
        Gunpowder = playerData.Gunpowder;
        Armor = playerData.Armor;
        SpeedStone = playerData.SpeedStone;

        Tp = playerData.Tp;
        Bp = playerData.Bp;
        Ep = playerData.Ep;

        Cannon15E = playerData.Cannon15E;
        Cannon30E = playerData.Cannon30E;
        Cannon45E = playerData.Cannon45E;
        Cannon60E = playerData.Cannon60E;
        Cannon75E = playerData.Cannon75E;
        Cannon90E = playerData.Cannon90E;

        Cannon15I = playerData.Cannon15I;
        Cannon30I = playerData.Cannon30I;
        Cannon45I = playerData.Cannon45I;
        Cannon60I = playerData.Cannon60I;
        Cannon75I = playerData.Cannon75I;
        Cannon90I = playerData.Cannon90I;

        KilledNpc = playerData.KilledNpc;
        KilledPlayer = playerData.KilledPlayer;
        TowerDamage = playerData.TowerDamage;
        NpcDamage = playerData.NpcDamage;
        PlayerDamage = playerData.PlayerDamage;
        TotalDead = playerData.TotalDead;
        EventPoint = playerData.EventPoint;

        Rocket = playerData.Rocket;
        RaidMapTicket = playerData.RaidMapTicket;
        PirateTicket = playerData.PirateTicket;
        TradeItem = playerData.TradeItem;

        DailyKilledPlayers = playerData.DailyKilledPlayers;
        DailySeizedPlayers = playerData.DailySeizedPlayers;
        if (DailySeizedPlayers == null) DailySeizedPlayers = "";
        if (DailyKilledPlayers == null) DailyKilledPlayers = "";

        ActiveQuestId = playerData.ActiveQuestId;
        IsTutorialPassed = playerData.IsTutorialPassed;
        EliteShip = true;

        NicknameChangeDate = playerData.NicknameChangeDate;
        VipDate = playerData.VipDate;
        RegistrationDate = playerData.RegistrationDate;
        FleetLeftDate = playerData.FleetLeftDate;

        ChatBanDate = playerData.ChatBanDate;
        
        // ========== CLAN RANK DATA ==========
        Rank = playerData.Rank;
        
        // ========== ADMIN DATA ==========
        Admin = playerData.Admin;

        // Loading ends here; the steps below start the game and then fill the UI from the values
        // just set.
        GoldDecks = playerData.GoldDecks;
        EliteDecks = playerData.EliteDecks;

        // AddPlayer runs only while no local player exists, so a repeated load does not request a
        // second player object, and it receives the corrected Map.
        ClientManager.StartGame("STG");
        
        if (NetworkClient.localPlayer == null)
            NetworkClient.AddPlayer(Map);

        // Ball counts are fetched after the cannon fields above are filled.
        CanvasController.BallController.GetBalls();

        // Each label is written only if it exists; in a culture whose group separator is a comma,
        // 1234567 becomes "1,234,567" and then "1.234.567".
        if (CanvasController != null)
        {
            if (CanvasController.GoldValueTMP != null)
                CanvasController.GoldValueTMP.text = Gold.ToString("#,0").Replace(',', '.');
            if (CanvasController.GoldValueTMP2 != null)
            {
                CanvasController.GoldValueTMP2.text = Gold.ToString("#,0").Replace(',', '.');
                CanvasController.GoldValueTMP2.gameObject.SetActive(true);
            }
            if (CanvasController.PearlValueTMP != null)
                CanvasController.PearlValueTMP.text = Pearl.ToString("#,0").Replace(',', '.');
            if (CanvasController.PearlValueTMP2 != null)
            {
                CanvasController.PearlValueTMP2.text = Pearl.ToString("#,0").Replace(',', '.');
                CanvasController.PearlValueTMP2.gameObject.SetActive(true);
            }
        }

        // Ban and VIP dates are compared with UtcNow, so they are read as UTC times.
        if (ChatBanDate > DateTime.UtcNow)
        {
            CanvasController.isBanned = true;
        }

        if (VipDate > DateTime.UtcNow)
        {
            Vip = true;
        }

        // The nickname button is enabled once a full day has passed since the last change; a
        // change at 10:00 UTC unlocks it after 10:00 UTC the next day.
        if (NicknameChangeDate.AddDays(1) < DateTime.UtcNow)
        {
            CanvasController.UIChangeNicknameButton.interactable = true;
        }
        else
        {
            CanvasController.UIChangeNicknameButton.interactable = false;
        }

        CanvasController.UIShipIdValueTMP.text = Id.ToString();
        // Dates are shown day-first with a " UTC" suffix, e.g. "05-03-2024 14:00:00 UTC".
        CanvasController.UIShipVipDateValueTMP.text = VipDate.ToString("dd-MM-yyyy HH:mm:ss") + " UTC";
        CanvasController.UIShipNicknameChangeDateValueTMP.text =
            NicknameChangeDate.ToString("dd-MM-yyyy HH:mm:ss") + " UTC";
        CanvasController.UIShipFleetLeftDateValueTMP.text = FleetLeftDate.ToString("dd-MM-yyyy HH:mm:ss") + " UTC";
        ChatBanMessage = playerData.ChatBanMessage;
        ChatBanDate = playerData.ChatBanDate;
        ChatBanReason = playerData.ChatBanReason;

        // Null becomes "" before Replace, and every "none" substring is removed, so
        // "IcePearl,none" becomes "IcePearl,".
        SpecialDesigns = playerData.SpecialDesigns ?? "";
        SpecialDesigns = SpecialDesigns.Replace("none", "");
        if (SpecialDesigns == null)
            SpecialDesigns = "";

        // Both elite ship entries are hidden on every load.
        CanvasController.MarketEliteShip.SetActive(false);
        CanvasController.TenderEliteShip.SetActive(false);

        // Runs after Design is set.
        CanvasController.ShipVisibilityController.SetVisibility();

        // The ping counter is only turned on here for admins; nothing in this method turns it off.
        if (Admin)
        {
            CanvasController.PingCounterGO.SetActive(true);
        }

        // PirateTicket and TradeItem labels are null-checked, while the other counters are written
        // directly.
        CanvasController.SpeedStoneCountTMP.text = SpeedStone.ToString();
        if (CanvasController != null && CanvasController.PirateTicketCountTMP != null)
            CanvasController.PirateTicketCountTMP.text = PirateTicket.ToString();

        if (CanvasController != null && CanvasController.TradeItemCountTMP != null)
            CanvasController.TradeItemCountTMP.text = TradeItem.ToString();

        CanvasController.SpeedStoneCountAndroidTMP.text = SpeedStone.ToString();
        CanvasController.RocketCountTMP.text = Rocket.ToString();
        CanvasController.RocketCountTMPAndroid.text = Rocket.ToString();
        CanvasController.GunpowderCountTMP.text = Gunpowder.ToString();
        CanvasController.ArmorCountTMP.text = Armor.ToString();
        CanvasController.GunpowderCountTMPAndroid.text = Gunpowder.ToString();
        CanvasController.ArmorCountTMPAndroid.text = Armor.ToString();
        CanvasController.FireworkballCountTMP.text = Fireworkball.ToString();
        CanvasController.FireworkballCountTMPAndroid.text = Fireworkball.ToString();
        CanvasController.HealballCountTMP.text = Healball.ToString();
        CanvasController.HealballCountTMPAndroid.text = Healball.ToString();

        // Delay the design picture until DesignController has loaded its data
        CancelInvoke(nameof(SetDesignPictureUI));
        // Cancelling first leaves a single pending call when loads repeat within two seconds.
        Invoke(nameof(SetDesignPictureUI), 2.0f);
        
    }

    /// <summary>
    /// Shows the first sprite listed for the current design.
    /// </summary>
    private void SetDesignPictureUI()
    {
        // Returns quietly if the controller, its DesignController or the ship image is missing.
        if (CanvasController == null || CanvasController.DesignController == null || CanvasController.UIShipShipImage == null)
            return;

        // An empty or missing picture table means the data is not ready yet, so nothing changes.
        var dict = CanvasController.DesignController.DesignPicturesDict;
        if (dict == null || dict.Count == 0)
            return;

        // An unknown or empty design falls back to "Boat"; if "Boat" is also absent, the target is
        // null and the image stays unchanged.
        string targetDesign = (string)Design;
        if (string.IsNullOrEmpty(targetDesign) || !dict.ContainsKey(targetDesign))
        {
            targetDesign = dict.ContainsKey("Boat") ? "Boat" : null;
        }

        // The sprite is changed only when the design has at least one sprite.
        if (!string.IsNullOrEmpty(targetDesign) && dict[targetDesign] != null && dict[targetDesign].Count > 0)
        {
            CanvasController.UIShipShipImage.sprite = dict[targetDesign][0];
        }
    }

    /// <summary>
    /// Appends one entry plus ";" to the pending buffer.
    /// </summary>
    private void UpdateJson(string newData, string isVerified = "n")
    {
        // Only the "PrivateUpdate" tag appends; the default "n" or any other tag drops the entry
        // without notice.
        if (isVerified != "PrivateUpdate")
            return;

        // Example: on an empty buffer, "Gold:1500" makes Json "Gold:1500;".
        Json = (string)Json + newData + ";";
    }

    /// <summary>
    /// Queues one field change and refreshes its label; the ref field is read but not changed here.
    /// </summary>
    public void UpdateValue<T>(ref T field, string name, string isVerified = "n")
    {
        // Invariant culture keeps decimal points as dots whatever the device culture; a bool
        // becomes "True" or "False".
        string value = Convert.ToString(field, CultureInfo.InvariantCulture);
        UpdateJson(name + ":" + value, isVerified);

        // Only values that parse as an int reach the labels; e.g. Gold 1500 refreshes the gold
        // labels, while a long above int.MaxValue or a text value is queued without a label
        // change.
        if (int.TryParse(value, out int number))
            CanvasValueUpdate(name, number);
    }

    /// <summary>
    /// Runs every 2.5 seconds from Start.
    /// </summary>
    public void UpdateDataClient()
    {
        // Position is queued only while a player ship exists and only when its string form has
        // changed since the last queued position.
        if (CanvasController.PPlayerC != null)
        {
            if (lastposition != CanvasController.PPlayerC.gameObject.transform.position.ToString())
            {
                lastposition = CanvasController.PPlayerC.gameObject.transform.position.ToString();
                // Writes the Vector3's own parenthesized form, which ParseVector3 can read back on
                // the next load.
                Json = (string)Json + "Position:" + CanvasController.PPlayerC.gameObject.transform.position + ";";
            }
        }

        // Nothing is sent for an empty buffer; while a cheat is flagged, the buffer is neither
        // sent nor cleared.
        if (Json != "" && !AntiCheat.IsCheatDetected)
        {
            // Example message: "Id:42;Gold:1500;Position:(1.00, 0.00, 2.00);".
            Json = "Id:" + Id + ";" + (string)Json;

            // Key and IV are the UTF-8 bytes of these literals; AES accepts only 16, 24 or 32-byte
            // keys and a 16-byte IV, so the assignment throws if they encode to another length.
            string key = "<AES-KEY-16-CHR>";
            string iv = "<AES-IV-16-CHAR>";

            byte[] encryptedBytes;
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] ivBytes = Encoding.UTF8.GetBytes(iv);

            // CBC with PKCS7 padding, so the ciphertext length is a multiple of 16 bytes.
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = keyBytes;
                aesAlg.IV = ivBytes;
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7; // PKCS7 kullanılıyor

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // Disposing the writer flushes it and closes the CryptoStream, which writes
                    // the final padded block; reading the memory stream only after this block ends
                    // gives the complete ciphertext.
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                    {
                        streamWriter.Write((string)Json);
                    }

                    // The StreamWriter encodes the text as UTF-8 before encryption.
                    encryptedBytes = memoryStream.ToArray();
                }
            }

            // Encrypted payload (base64) for actual data
            var encrypted = Convert.ToBase64String(encryptedBytes);
            
            // Newtonsoft turns the one-item Tuple into {"Item1":"<base64>"}.
            CanvasController.ClientSocketController.Send("update_player", JsonConvert.SerializeObject(new Tuple<string>(encrypted)));

            // Cleared only after Send returns; if Send throws, the entries stay queued for the
            // next tick.
            Json = "";
        }
    }

    /// <summary>
    /// Writes a value into the labels tied to a field name, then into the current-ammo labels if
    /// that name is the selected cannon or harpoon.
    /// </summary>
    private void CanvasValueUpdate(string name, int value)
    {
        // Names without a case change no counter label and only reach the ammo check below.
        switch (name)
        {
            case "Gold":
                CanvasController.GoldValueTMP.text = value.ToString("#,0").Replace(',', '.');
                CanvasController.GoldValueTMP2.text = value.ToString("#,0").Replace(',', '.');
                break;
            case "Pearl":
                CanvasController.PearlValueTMP.text = value.ToString("#,0").Replace(',', '.');
                CanvasController.PearlValueTMP2.text = value.ToString("#,0").Replace(',', '.');
                break;
            case "Tp":
                CanvasController.TpTMP.text = CanvasController.Localize("ExperiencePoint") + value.ToString("#,0").Replace(',', '.');
                CanvasController.TpTMP2.text = CanvasController.Localize("ExperiencePoint") + value.ToString("#,0").Replace(',', '.');
                CanvasController.TpTMPAndroid.text = CanvasController.Localize("ExperiencePoint") + value.ToString("#,0").Replace(',', '.');
                break;
            case "Ep":
                CanvasController.EpTMP.text = value.ToString("#,0").Replace(',', '.') + " / " +
                                              CanvasController.CalculateNextDesignEp().ToString("#,0")
                                                  .Replace(',', '.');
                break;
            case "Hollowball":
                CanvasController.HollowballCountTMP.text = value.ToString();
                CanvasController.HollowballCountTMPAndroid.text = value.ToString();
                break;
            case "Eliteball":
                CanvasController.EliteballCountTMP.text = value.ToString();
                CanvasController.EliteballCountTMPAndroid.text = value.ToString();
                break;
            case "Fireworkball":
                CanvasController.FireworkballCountTMP.text = value.ToString();
                CanvasController.FireworkballCountTMPAndroid.text = value.ToString();
                break;
            case "Healball":                CanvasController.HealballCountTMP.text = value.ToString();
                CanvasController.HealballCountTMPAndroid.text = value.ToString();
                break;
            case "Snowball":
                CanvasController.SnowballCountTMP.text = value.ToString();
                CanvasController.SnowballCountTMPAndroid.text = value.ToString();
                break;

            case "Gunpowder":
                CanvasController.GunpowderCountTMP.text = value.ToString();
                CanvasController.GunpowderCountTMPAndroid.text = value.ToString();
                break;
            case "Armor":
                CanvasController.ArmorCountTMP.text = value.ToString();
                CanvasController.ArmorCountTMPAndroid.text = value.ToString();
                break;
            case "Woodharpoon":
                CanvasController.WoodharpoonCountTMP.text = value.ToString();
                CanvasController.WoodharpoonCountTMPAndroid.text = value.ToString();
                break;
            case "Eliteharpoon":
                CanvasController.EliteharpoonCountTMP.text = value.ToString();
                CanvasController.EliteharpoonCountTMPAndroid.text = value.ToString();
                break;
            
            case "SpeedStone":
                CanvasController.SpeedStoneCountTMP.text = value.ToString();
                CanvasController.SpeedStoneCountAndroidTMP.text = value.ToString();
                break;
            case "PirateTicket":
                if (CanvasController != null && CanvasController.PirateTicketCountTMP != null)
                    CanvasController.PirateTicketCountTMP.text = value.ToString();
                break;
            case "TradeItem":
                if (CanvasController != null && CanvasController.TradeItemCountTMP != null)
                    CanvasController.TradeItemCountTMP.text = value.ToString();
                break;
            case "Rocket":
                CanvasController.RocketCountTMP.text = value.ToString();
                CanvasController.RocketCountTMPAndroid.text = value.ToString();
                break;
        }

        // Compares with the name of the selected cannon; e.g. Hollowball at 250 while selected
        // shows "250" in white.
        if (CanvasController.PAttackSystemC.Cannon == name)
        {
            // Counts of 1,000,000 or more show "∞" in red; 999999 still shows the number in white.
            if (value >= 1000000)
            {
                CanvasController.CurrentCannonTMP.text = "∞";
                CanvasController.CurrentCannonTMP2.text = "∞";
                CanvasController.CurrentCannonTMPAndroid.text = "∞";
                CanvasController.CurrentCannonTMP.color = Color.red;
                CanvasController.CurrentCannonTMP2.color = Color.red;
                CanvasController.CurrentCannonTMPAndroid.color = Color.red;
            }
            else
            {
                CanvasController.CurrentCannonTMP.color = Color.white;
                CanvasController.CurrentCannonTMP2.color = Color.white;
                CanvasController.CurrentCannonTMPAndroid.color = Color.white;
                CanvasController.CurrentCannonTMP.text = value.ToString();
                CanvasController.CurrentCannonTMP2.text = value.ToString();
                CanvasController.CurrentCannonTMPAndroid.text = value.ToString();
            }
        }
        else if (CanvasController.PAttackSystemC.Harpoon == name)
        {
            // Same threshold for the selected harpoon; a name equal to the selected cannon never
            // reaches this branch.
            if (value >= 1000000)
            {
                CanvasController.CurrentHarpoonTMP.text = "∞";
                CanvasController.CurrentHarpoonTMP2.text = "∞";
                CanvasController.CurrentHarpoonTMPAndroid.text = "∞";
                CanvasController.CurrentHarpoonTMP.color = Color.red;
                CanvasController.CurrentHarpoonTMP2.color = Color.red;
                CanvasController.CurrentHarpoonTMPAndroid.color = Color.red;
            }
            else
            {
                CanvasController.CurrentHarpoonTMP.color = Color.white;
                CanvasController.CurrentHarpoonTMP2.color = Color.white;
                CanvasController.CurrentHarpoonTMPAndroid.color = Color.white;
                CanvasController.CurrentHarpoonTMP.text = value.ToString();
                CanvasController.CurrentHarpoonTMP2.text = value.ToString();
                CanvasController.CurrentHarpoonTMPAndroid.text = value.ToString();
            }
        }
    }

    /// <summary>
    /// Applies paired prize lists: PrizeKeys[i] goes with PrizeValues[i], so PrizeValues needs at
    /// least as many entries as PrizeKeys.
    /// </summary>
    public void SwitchCaseUpdate(List<string> PrizeKeys, List<int> PrizeValues, bool canvasText = true,
        int extraBonus = 0, bool islandBonus = false, bool newPlayerBonus = false)
    {
        // PrizeKeys is changed in place by localization and tag removal, so the caller's list ends
        // up with display text.
        for (int i = 0; i < PrizeKeys.Count; i++)
        {
            // Each known key adds its value to the field and queues it through UpdateValue, which
            // also refreshes a numeric label.
            switch (PrizeKeys[i])
            {
                case "Tp":
                    Tp += PrizeValues[i];
                    UpdateValue(ref Tp, nameof(Tp), "PrivateUpdate");
                    break;
                case "Gold":
                    Gold += PrizeValues[i];
                    UpdateValue(ref Gold, nameof(Gold), "PrivateUpdate");
                    break;
                case "Pearl":
                    Pearl += PrizeValues[i];
                    UpdateValue(ref Pearl, nameof(Pearl), "PrivateUpdate");
                    break;
                case "Gunpowder":
                    Gunpowder += PrizeValues[i];
                    UpdateValue(ref Gunpowder, nameof(Gunpowder), "PrivateUpdate");
                    break;
                case "Armor":
                    Armor += PrizeValues[i];
                    UpdateValue(ref Armor, nameof(Armor), "PrivateUpdate");
                    break;
                // EliteShip and StarterPackage ignore the prize value and are set true.
                case "EliteShip":
                    EliteShip = true;
                    UpdateValue(ref EliteShip, nameof(EliteShip), "PrivateUpdate");
                    break;
                case "Hp":
                    Hp += PrizeValues[i];
                    UpdateValue(ref Hp, nameof(Hp), "PrivateUpdate");
                    break;
                case "Ep":
                    Ep += PrizeValues[i];
                    UpdateValue(ref Ep, nameof(Ep), "PrivateUpdate");
                    break;
                case "Bp":
                    Bp += PrizeValues[i];
                    UpdateValue(ref Bp, nameof(Bp), "PrivateUpdate");
                    break;
                case "SpeedStone":
                    SpeedStone += PrizeValues[i];
                    UpdateValue(ref SpeedStone, nameof(SpeedStone), "PrivateUpdate");
                    break;

                case "Hollowball":
                    Hollowball += PrizeValues[i];
                    UpdateValue(ref Hollowball, nameof(Hollowball), "PrivateUpdate");
                    break;
                case "Eliteball":
                    Eliteball += PrizeValues[i];
                    UpdateValue(ref Eliteball, nameof(Eliteball), "PrivateUpdate");
                    break;
                case "Fireworkball":
                    Fireworkball += PrizeValues[i];
                    UpdateValue(ref Fireworkball, nameof(Fireworkball), "PrivateUpdate");
                    break;
                case "Healball":
                    Healball += PrizeValues[i];
                    UpdateValue(ref Healball, nameof(Healball), "PrivateUpdate");
                    break;
                case "Snowball":
                    Snowball += PrizeValues[i];
                    UpdateValue(ref Snowball, nameof(Snowball), "PrivateUpdate");
                    break;
                case "Woodharpoon":
                    Woodharpoon += PrizeValues[i];
                    UpdateValue(ref Woodharpoon, nameof(Woodharpoon), "PrivateUpdate");
                    break;
                case "Eliteharpoon":
                    Eliteharpoon += PrizeValues[i];
                    UpdateValue(ref Eliteharpoon, nameof(Eliteharpoon), "PrivateUpdate");
                    break;
                case "Rocket":
                    Rocket += PrizeValues[i];
                    UpdateValue(ref Rocket, nameof(Rocket), "PrivateUpdate");
                    break;
                case "RaidMapTicket":
                    RaidMapTicket += PrizeValues[i];
                    UpdateValue(ref RaidMapTicket, nameof(RaidMapTicket), "PrivateUpdate");
                    break;
                case "PirateTicket":
                    PirateTicket += PrizeValues[i];
                    UpdateValue(ref PirateTicket, nameof(PirateTicket), "PrivateUpdate");
                    if (CanvasController != null && CanvasController.PirateTicketCountTMP != null)
                        CanvasController.PirateTicketCountTMP.text = PirateTicket.ToString();
                    break;
                case "TradeItem":
                    TradeItem += PrizeValues[i];
                    UpdateValue(ref TradeItem, nameof(TradeItem), "PrivateUpdate");
                    if (CanvasController != null && CanvasController.TradeItemCountTMP != null)
                        CanvasController.TradeItemCountTMP.text = TradeItem.ToString();
                    break;
                case "StarterPackage":
                    StarterPackage = true;
                    UpdateValue(ref StarterPackage, nameof(StarterPackage), "PrivateUpdate");
                    break;
                // Each "I" cannon case also calls RefreshUI so the ball panel shows the new count.
                case "Cannon15I":
                    Cannon15I += PrizeValues[i];
                    UpdateValue(ref Cannon15I, nameof(Cannon15I), "PrivateUpdate");
                    CanvasController.BallController.RefreshUI();
                    break;
                case "Cannon30I":
                    Cannon30I += PrizeValues[i];
                    UpdateValue(ref Cannon30I, nameof(Cannon30I), "PrivateUpdate");
                    CanvasController.BallController.RefreshUI();
                    break;
                case "Cannon45I":
                    Cannon45I += PrizeValues[i];
                    UpdateValue(ref Cannon45I, nameof(Cannon45I), "PrivateUpdate");
                    CanvasController.BallController.RefreshUI();
                    break;
                case "Cannon60I":
                    Cannon60I += PrizeValues[i];
                    UpdateValue(ref Cannon60I, nameof(Cannon60I), "PrivateUpdate");
                    CanvasController.BallController.RefreshUI();
                    break;
                case "Cannon75I":
                    Cannon75I += PrizeValues[i];
                    UpdateValue(ref Cannon75I, nameof(Cannon75I), "PrivateUpdate");
                    CanvasController.BallController.RefreshUI();
                    break;
                case "Cannon90I":
                    Cannon90I += PrizeValues[i];
                    UpdateValue(ref Cannon90I, nameof(Cannon90I), "PrivateUpdate");
                    CanvasController.BallController.RefreshUI();
                    break;
                case "[Design]IcePearl":
                    // Skips if "IcePearl," is already in the list, so repeated wins don't add it
                    // twice.
                    if (SpecialDesigns.Contains("IcePearl,"))
                        break;

                    SpecialDesigns += "IcePearl,";
                    UpdateValue(ref SpecialDesigns, nameof(SpecialDesigns), "PrivateUpdate");
                    break;
                case "EventPoint":
                    EventPoint += PrizeValues[i];
                    UpdateValue(ref EventPoint, nameof(EventPoint), "PrivateUpdate");
                    break;
                default:
                    // Any other "[Design]" key adds that design; keys with no tag and no case
                    // change no state but still get a message below.
                    if (!string.IsNullOrEmpty(PrizeKeys[i]) && PrizeKeys[i].StartsWith("[Design]"))
                    {
                        // Example: "[Design] Storm" gives "Storm" once trimmed.
                        string designName = PrizeKeys[i].Substring("[Design]".Length).Trim();
                        if (!string.IsNullOrEmpty(designName))
                        {
                            // Split on commas so that a whole name must match, not just a
                            // substring.
                            List<string> existingDesigns = new List<string>((SpecialDesigns ?? "").Split(','));
                            if (!existingDesigns.Contains(designName))
                            {
                                // Example: "IcePearl" without a trailing comma becomes "IcePearl,"
                                // and then "IcePearl,Storm,".
                                if (!string.IsNullOrEmpty(SpecialDesigns) && !SpecialDesigns.EndsWith(","))
                                    SpecialDesigns += ",";
                                
                                SpecialDesigns += designName + ",";
                                UpdateValue(ref SpecialDesigns, nameof(SpecialDesigns), "PrivateUpdate");
                            }
                        }
                    }
                    break;
            }

            // Keys found in the localization table are swapped for their translated text.
            if (CanvasController.KeyExists(PrizeKeys[i]))
            {
                PrizeKeys[i] = CanvasController.Localize(PrizeKeys[i]);
            }

            // With canvasText false the state still changes, but no message is written.
            if (canvasText)
            {
                // The "[Design]" tag is removed from the display text only.
                if (PrizeKeys[i].Contains("[Design]"))
                {
                    PrizeKeys[i] = PrizeKeys[i].Replace("[Design]", "");
                }

                // The prize value and display name fill the localized "PrizeWon" template.
                string message = CanvasController.Localize("PrizeWon", PrizeValues[i], PrizeKeys[i]);

                // The island bonus is shown as a percent, e.g. extraBonus 20 gives " (+%20 …)"; if
                // both flags are set, only the island bonus is shown.
                if (islandBonus)
                {
                    message +=
                        $" (+%{extraBonus} {CanvasController.Localize("IslandBonus")})";
                }
                else if (newPlayerBonus)
                {
                    // The new-player bonus is shown as a flat amount without a percent sign.
                    message += $" (+{extraBonus} {CanvasController.Localize("NewPlayerBonus")})";
                }

                // One message per prize, in list order.
                CanvasController.KillInfoTextWriter(message);
            }
        }
    }

    /// <summary>
    /// Returns true for any caller.
    /// </summary>
    public override bool Weaved()
    {
        return true;
    }

    /// <summary>
    /// Shape of the JSON record; LoadPlayerData copies only some fields, derives Vip from VipDate
    /// and sets EliteShip true.
    /// </summary>
    [Serializable]
    public class PlayerData
    {
        public int ActiveQuestId;
        public bool Admin;
        public long Armor;
        public DateTime BanDate;
        public string BanReason;
        public long Bp;
        public int Cannon15E;
        public int Cannon15I;
        public int Cannon30E;
        public int Cannon30I;
        public int Cannon45E;
        public int Cannon45I;
        public int Cannon60E;
        public int Cannon60I;
        public int Cannon75E;
        public int Cannon75I;
        public int Cannon90E;
        public int Cannon90I;
        public DateTime ChatBanDate;
        public string ChatBanMessage;
        public string ChatBanReason;
        public string DailyKilledPlayers;
        public string DailySeizedPlayers;
        public string Design;
        public long Eliteball;
        public long Fireworkball;
        public long Eliteharpoon;
        public string Email;
        public long Ep;
        public long EventPoint;
        public DateTime FleetLeftDate;
        public long Gold;
        public long Gunpowder;
        public long Hollowball;
        public long Snowball;
        public long Healball;
        public int Hp;
        public int Id;
        public int Level;
        public int LevelPassedCount;
        public bool IsTutorialPassed;
        public long KilledNpc;
        public long KilledPlayer;
        public string Map;
        public string Nickname;
        public DateTime NicknameChangeDate;
        public long NpcDamage;
        public long Pearl;
        public long PlayerDamage;
        public string Position;
        public string PreviousMap;
        public long RaidMapTicket;
        public long PirateTicket;
        public long TradeItem;
        public DateTime RegistrationDate;
        public long Rocket;
        public long SpeedStone;
        public bool StarterPackage;
        public long TotalDead;
        public long TowerDamage;
        public long Tp;
        public string Username;
        public bool Vip;
        public DateTime VipDate;
        public long Woodharpoon;
        public bool EliteShip;
        public int Rank;
        public string SpecialDesigns;
        public int GoldDecks;
        public int EliteDecks;
    }

    /// <summary>
    /// Can be placed on fields or properties and carries a RefreshUI flag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SyncedPropertyAttribute : Attribute
    {
        public bool RefreshUI { get; set; }
    }
}
