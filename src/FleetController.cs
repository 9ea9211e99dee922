/*
 * Runs the fleet screens for one client and keeps the screens of all members of a fleet in step
 * over Mirror. A client asks a backend through ClientSocketController for its fleet record,
 * decrypts and parses it into PlayerFleetData, and rebuilds the information, member, application,
 * donation and friendly-fleet lists from the record's comma-separated "id:name" strings. Most
 * edits follow one path: a request goes to the backend, then a requiresAuthority=false Command
 * runs on the server, and the server fans the change out through a ClientRpc that every client
 * receives and drops unless its PlayerFleetData.Id matches. Some of these paths wait for the
 * backend's reply before sending the Command, and others send with no callback and broadcast at
 * once. The server keeps FleetIDDictionary, which maps a fleet tag to its id, and SenderInFleet
 * reads it to check role, kick and donation commands against the sender's own fleet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Mirror;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FleetController : NetworkBehaviour
{
    // Network Manager
    public CustomNetworkManager CustomNetworkManager;
    public ServerManager ServerManager;
    public DatabaseController DatabaseController;
    // UI Stuff
    public CanvasController CanvasController;

    public TMP_InputField AddFriendlyFleetInputField;
    
    // ***GameObjects***
    [Header("ServerStuff")]
    public ServerInfo ServerInfo;
    
    // Data
    [Header("Data")]
    public Fleet PlayerFleetData;
    
    // Pages
    [Header("PagesMainGO")]
    
    // No - In Fleet (Main Pages)
    public GameObject InFleetGO;
    public GameObject NoFleetGO;
    public GameObject RestartGO;
    
    // No Fleet GO
    public GameObject CreateFleetGO;
    public GameObject SearchFleetGO;
    public GameObject FleetFoundGO;
    
    // Result GO
    public GameObject ResultGO;
    public TextMeshProUGUI ResultTextTMP;
    
    // Create Fleet - Input Fields
    [Header("CreateFleetINP")]
    public TMP_InputField CreateFleetFleetNameInputField;
    public TMP_InputField CreateFleetFleetTagInputField;
    
    // Search Fleet - Input Fields
    [Header("SearchFleetINP")]
    public TMP_InputField SearchFleetInputField;
    public TextMeshProUGUI FleetFoundFleetNameTMP;
    
    // In Fleet Pages - GameObjects
    [Header("InFleetPagesGO")]
    public GameObject InformationPageGO;
    public GameObject MembersPageGO;
    public GameObject DonationPageGO;
    public GameObject ApplicationPageGO;
    public GameObject FriendlyFleetsPageGO;
    public GameObject AnnouncementGO;
    
    // Announcement - On update
    public TMP_InputField AnnouncementINP;
    
    // In Fleet Pages
    
    // Fleet Information Page
    [Header("InformationPage")]
    public TextMeshProUGUI INF_FleetName;
    public TextMeshProUGUI INF_FleetTag;
    public TextMeshProUGUI INF_FleetLeader;
    public TextMeshProUGUI INF_FleetMembers;
    public TMP_InputField INF_Description;
    public GameObject INF_EditGO;
    public TMP_InputField INF_EditInputField;
    public Button INF_EditButton;



    // Fleet Members Page
    [Header("MembersPage")]
    public GameObject MEM_MemberParentGO;
    public GameObject MEM_MemberDraftGO;
    public GameObject MEM_EditGO;
    public TextMeshProUGUI MEM_EditNicknameTMP;

    // Fleet Application page
    [Header("ApplicationPage")] 
    public GameObject APP_MemberParentGO;
    public GameObject APP_MemberDraftGO;

    
    // Fleet Donation Page
    [Header("DonationPage")]
    public GameObject DON_MemberParentGO;
    public GameObject DON_MemberDraftGO;

    public TextMeshProUGUI DON_GoldText;
    public TextMeshProUGUI DON_PearlText;

    // Friendly Fleet Page
    [Header("FriendlyFleetPage")]
    public GameObject FF_ParentGO;
    public GameObject FF_DraftGO;


    
    // Announcement made
    public GameObject AnnouncementMadeGO;
    public TextMeshProUGUI AnnouncementMadeTMP;
    
    // UI Booleans
    public bool IsFirstData = true;
    /// <summary>
    /// Set by GetPlayerFleetRPC2 from the loaded record, before any member or applicant row is
    /// built, because MEM_AddMember and ADD_AddAppliedMember read these flags to decide which
    /// buttons each row gets and whether it gets listeners.
    /// </summary>
    public bool IsLeader;
    public bool IsCoLeader;
    /// <summary>
    /// The leader sees both lists, a co-leader sees only CoLeaderGameObjects, and a plain member
    /// sees neither; GetPlayerFleetRPC2 sets the state of each object on every load.
    /// </summary>
    public List<GameObject> LeaderGameObjects = new List<GameObject>();
    public List<GameObject> CoLeaderGameObjects = new List<GameObject>();

    /// <summary>
    /// Each NoPermission object is always set opposite to its Visiblity partner, so a plain member
    /// sees the no-permission panel in place of the application and friendly-fleet controls.
    /// </summary>
    public GameObject NoPermissionApplicationGO;
    public GameObject VisiblityApplicationGO;
    
    public GameObject NoPermissionFriendlyFleetGO;
    public GameObject VisiblityFriendlyFleetGO;

    /// <summary>
    /// Confirmation dialog for leaving; OpenLeaveControlVoid opens it after the leader check, and
    /// CloseLeaveControlVoid or MEM_LeaveFleet closes it.
    /// </summary>
    public GameObject LeaveControlGO;
    
    // Fleet Vars
    private string ChangeRolePlayerName = "";
    /// <summary>
    /// ChangeRolePlayerName holds the full "id:name" of the row opened in the member edit page,
    /// ChangeRoleRoleName holds the GameObject name of the last role button pressed, and
    /// ChangeRolePreviousButton holds that button's Image so its highlight can be reset;
    /// MEM_ChangeRoleVoid reads all three.
    /// </summary>
    private string ChangeRoleRoleName = "";
    private Image ChangeRolePreviousButton;
    /// <summary>
    /// On the server, ChangeFleetTagCMD rewrites the NetworkTag of every entry whose Tag equals the
    /// fleet's old tag.
    /// </summary>
    public List<IslandMap> IslandMaps = new List<IslandMap>();

    // Fleet Tower Features
    public Dictionary<int, TowerFeatures> TowerFeatures = new Dictionary<int, TowerFeatures>
    {
        //LEVEL 0
        {0, new TowerFeatures() { Level = 0, Hp = 0, UpgradeCostGold = 0, UpgradeCostPearl = 0, Time = 0, Damage = 5000 } },
        
        //LEVEL 1
        {1, new TowerFeatures() { Level = 1, Hp = 7500000, UpgradeCostGold = 7000000, UpgradeCostPearl = 10000, Time = 10, Damage = 5000 } },
        
        //LEVEL 2
        {2, new TowerFeatures() { Level = 2, Hp = 10000000, UpgradeCostGold = 12500000, UpgradeCostPearl = 25000, Time = 30, Damage = 7500 } },
        
        //LEVEL 3
        {3, new TowerFeatures() { Level = 3, Hp = 15000000, UpgradeCostGold = 17500000, UpgradeCostPearl = 40000, Time = 45, Damage = 12500 } },
    };
    

    /// <summary>
    /// Sends no request unless it is passed exactly "Privkey", which is what every call in this
    /// class passes. The request key k is "Id:Name" of the local player, and the reply is handled
    /// by GetPlayerFleetCallback.
    /// </summary>
    public void GetPlayerFleet(string val)
    {
        if (val != "Privkey")
            return;
        
        
        CanvasController.ClientSocketController.Send("fleet_user_data", JsonConvert.SerializeObject(new
        {
            k = DatabaseController.Id + ":" + (string)DatabaseController.Name,
        }), GetPlayerFleetCallback);
    }

    /// <summary>
    /// A failed reply resets the screen to the no-fleet state. A successful reply carries the fleet
    /// record as base64 AES ciphertext of its JSON, and it is decoded here before
    /// GetPlayerFleetRPC2 applies it.
    /// </summary>
    private void GetPlayerFleetCallback(string response)
    {
        // Deserialize the response
        WebSocketResponse deserializedResponse = JsonConvert.DeserializeObject<WebSocketResponse>(response);
        // Check if the operation was successful
        if (!deserializedResponse.success)
        {
            GetPlayerFleetRPC2(null);
            return;
        }
        
        try
        {
            var decryptedResponseData = "";
            
            // Convert.FromBase64String throws FormatException on malformed data, and the catch
            // below handles it.
            byte[] cipherBytes = Convert.FromBase64String(deserializedResponse.data.ToString());

            // Key and IV are the UTF-8 bytes of these fixed strings. AES needs a 16-byte IV and a
            // key of 16, 24 or 32 bytes, so any change to either string must keep a valid byte
            // length.
            byte[] key = Encoding.UTF8.GetBytes("YOUR_AES_KEY_16B");
            byte[] iv = Encoding.UTF8.GetBytes("YOUR_AES_IV_16BY");

            // The mode and padding must match the way the backend encrypted the data. A mismatch
            // either throws at the PKCS7 padding check in TransformFinalBlock or yields text that
            // fails JSON parsing, and both cases end in the catch.
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] decryptedBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                    decryptedResponseData = Encoding.UTF8.GetString(decryptedBytes);
                }
            }
            GetPlayerFleetRPC2(JsonConvert.DeserializeObject<Fleet>(decryptedResponseData));
        }
        catch (Exception e)
        {
            // Any failure while decoding or parsing is only printed. PlayerFleetData and the
            // panels keep their previous state here, whereas a failed reply clears them through
            // GetPlayerFleetRPC2(null).
            print(e);
        }
    }

    /// <summary>
    /// Applies a whole fleet record locally. A null record switches to the no-fleet page and clears
    /// the fleet tag everywhere. Otherwise it empties the four row lists, sets the permission
    /// flags, rebuilds member, applicant, donation and friendly rows, and fills the labels. The
    /// steps run in that order because the row builders read IsLeader and IsCoLeader and add to
    /// TotalMemberCount.
    /// </summary>
    private void GetPlayerFleetRPC2(Fleet fleet)
    {
        if (fleet == null)
        {
            NoFleetGO.SetActive(true);
            InFleetGO.SetActive(false);
            PlayerFleetData = null;
            // The fleet tag is cleared in three places: the database controller, the player's
            // NetworkFleet field, and the server through SetterFleetCMD.
            DatabaseController.Fleet = "";
            CanvasController.PPlayerC.NetworkFleet = "";
            CanvasController.PPlayerC.SetterFleetCMD("");

            // With no fleet, the upgrade panel shows zero gold and pearl.
            CanvasController.FleetUpgradeGoldValueTMP.text = 0.ToString();
            CanvasController.FleetUpgradePearlValueTMP.text = 0.ToString();
                
            return;
        }
        
        // Every list keeps its child named "Draft", and every other row from an earlier load is
        // removed.
        foreach (Transform child in APP_MemberParentGO.transform) {
            if (child.gameObject.name != "Draft")
            {
                Destroy(child.gameObject);
            }
        }
        
        foreach (Transform child in MEM_MemberParentGO.transform) {
            if (child.gameObject.name != "Draft")
            {
                // Unity's Destroy only removes the object at the end of the frame. The rename
                // stops MEM_AddMember's Find(nicknamefull) from matching an old row in this same
                // frame, which would otherwise make it skip re-adding that member.
                child.gameObject.name += " (Destroyed)";
                Destroy(child.gameObject);
            }
        }
        
        foreach (Transform child in DON_MemberParentGO.transform) {
            if (child.gameObject.name != "Draft")
            {
                Destroy(child.gameObject);
            }
        }
        
        foreach (Transform child in FF_ParentGO.transform) {
            if (child.gameObject.name != "Draft")
            {
                Destroy(child.gameObject);
            }
        }
        
        PlayerFleetData = fleet;
        // The count starts at zero and MEM_AddMember raises it once for each new row, so after the
        // rebuild it equals the number of distinct non-empty leader, co-leader and member entries.
        PlayerFleetData.TotalMemberCount = 0;
        NoFleetGO.SetActive(false);
        InFleetGO.SetActive(true);
        
        // The tag is pushed to the player object both directly and through the server command, and
        // NicknameHookLocal then refreshes the displayed name with the new tag.
        CanvasController.PPlayerC.NetworkFleet = PlayerFleetData.Tag;
        CanvasController.PPlayerC.SetterFleetCMD(PlayerFleetData.Tag);
        DatabaseController.Fleet = PlayerFleetData.Tag;
        CanvasController.PPlayerC.NicknameHookLocal();
        
        // Check Permission
        IsLeader = false;
        IsCoLeader = false;
        // Leader and co-leader entries are stored as "Id:Name", so the local player's id and name
        // are joined the same way. For example, Id 12 and Name "Ann" give "12:Ann".
        if (fleet.Leader == CanvasController.PPlayerC.Id + ":" + CanvasController.PPlayerC.Name)
        {
            IsLeader = true;
        }

        // Split always returns at least one element: an empty CoLeaders string gives one empty
        // entry, so this test is always true, and the empty entry simply never matches.
        var coleaders = fleet.CoLeaders.Split(",");
        if (coleaders.Length > 0)
        { 
            foreach (var coleader in coleaders)
            {
                if (coleader == CanvasController.PPlayerC.Id + ":" + CanvasController.PPlayerC.Name)
                {
                    IsCoLeader = true;
                }
            }
        }
        
        // Leader
        if (IsLeader)
        {
            // The leader gets every leader and co-leader control plus the application and
            // friendly-fleet panels.
            foreach (var leaderGO in LeaderGameObjects)
            {
                leaderGO.SetActive(true);
            }
            foreach (var CoLeaderGO in CoLeaderGameObjects)
            {
                CoLeaderGO.SetActive(true);
            }
            
            VisiblityFriendlyFleetGO.SetActive(true);
            VisiblityApplicationGO.SetActive(true);
            
            NoPermissionApplicationGO.SetActive(false);
            NoPermissionFriendlyFleetGO.SetActive(false);
        }
        
        // CoLeader
        else if (IsCoLeader)
        {
            // A co-leader gets the co-leader controls and both panels but none of the leader-only
            // objects.
            foreach (var leaderGO in LeaderGameObjects)
            {
                leaderGO.SetActive(false);
            }
            foreach (var CoLeaderGO in CoLeaderGameObjects)
            {
                CoLeaderGO.SetActive(true);
            }
            
            VisiblityFriendlyFleetGO.SetActive(true);
            VisiblityApplicationGO.SetActive(true);
            
            NoPermissionApplicationGO.SetActive(false);
            NoPermissionFriendlyFleetGO.SetActive(false);
        }
        
        // Member
        else
        {
            // A plain member sees no management controls and gets the no-permission panels
            // instead.
            foreach (var leaderGO in LeaderGameObjects)
            {
                leaderGO.SetActive(false);
            }
            foreach (var CoLeaderGO in CoLeaderGameObjects)
            {
                CoLeaderGO.SetActive(false);
            }
            
            VisiblityFriendlyFleetGO.SetActive(false);
            VisiblityApplicationGO.SetActive(false);
            
            NoPermissionApplicationGO.SetActive(true);
            NoPermissionFriendlyFleetGO.SetActive(true);
        }
        
        // Add Leader
        MEM_AddMember(fleet.Leader, 1, true, false, true);
        // Add CoLeaders
        
        foreach (var coLeader in fleet.CoLeaders.Split(","))
        {
            // Co-leaders are passed as role 2 with isMember false, so only the leader gets Role
            // and Exit buttons on their rows. Empty entries from stray commas are dropped inside
            // MEM_AddMember.
            MEM_AddMember(coLeader, 2, true, false,false);
        }
        
        // Add Members
        foreach (var member in PlayerFleetData.Members.Split(","))
        {
            // Members are passed as role 3 with isMember true, so the leader and co-leaders get an
            // Exit button and only the leader gets a Role button.
            MEM_AddMember(member, 3, true, true, false);
        }
            
        // Check Permission, if he has, Add AppliedMembers
        if (IsLeader || IsCoLeader)
        {
            // Applicant rows are built only for the leader and co-leaders at load.
            // ADD_AddAppliedMember skips empty entries.
            foreach (var appliedMember in PlayerFleetData.AppliedMembers.Split(","))
            {
                ADD_AddAppliedMember(appliedMember);
            }
        }

        // Each history entry is "id:name:amount:type" separated by commas, and empty entries are
        // skipped. For example, "12:Ann:500:0" becomes a gold row for Ann with amount 500.
        if (fleet.DonationHistory != null && fleet.DonationHistory != "")
        {
            foreach (var donationMember in PlayerFleetData.DonationHistory.Split(","))
            {
                if (donationMember == "")
                    continue;
                
                var donationMemberData = donationMember.Split(":");
                
                // A type field of "0" means gold, and any other value is shown as pearl.
                if (donationMemberData[3] == "0")
                {
                    DON_AddDonationMember(0, donationMemberData[0],donationMemberData[1],donationMemberData[2]);
                }
                else
                {
                    DON_AddDonationMember(1, donationMemberData[0],donationMemberData[1],donationMemberData[2]);
                }
            }
        }
        
        // The "#,0" format groups thousands with the culture's separator, and any comma is then
        // turned into a dot. Under a comma-grouping culture, 7500000 is shown as "7.500.000".
        DON_GoldText.text = PlayerFleetData.Gold.ToString("#,0").Replace(',', '.');
        DON_PearlText.text = PlayerFleetData.Pearl.ToString("#,0").Replace(',', '.');

        INF_FleetName.text = PlayerFleetData.Name;
        INF_FleetTag.text = PlayerFleetData.Tag;
        
        // Only the name part after the first colon is shown; Leader must contain a colon or this
        // line throws.
        INF_FleetLeader.text = PlayerFleetData.Leader.Split(":")[1];
        // 75 is the member cap, and APP_AcceptPlayer enforces the same value.
        INF_FleetMembers.text = PlayerFleetData.TotalMemberCount + " / 75";
        INF_Description.text = PlayerFleetData.Description;

        CanvasController.FleetUpgradeGoldValueTMP.text = PlayerFleetData.Gold.ToString("#,0").Replace(',', '.');
        CanvasController.FleetUpgradePearlValueTMP.text = PlayerFleetData.Pearl.ToString("#,0").Replace(',', '.');
        
        // Asks the server, through a command, to run ServerManager.GetActivePlayers for this
        // player's object.
        GetActivePlayers(CanvasController.Player);
        
        // Set only by CreateFleetVoidRPC, so the tag-to-id pair is registered on the server once,
        // on the first load after this client created the fleet.
        if (isFleetCreated)
        {
            isFleetCreated = false;
            SyncNewFleetCMD(PlayerFleetData.Tag, PlayerFleetData.Id);
        }

        // Friendly fleets come as a comma-separated tag list that may be null or contain empty
        // entries.
        if (PlayerFleetData.FriendlyFleets != null)
        {
            foreach (var friendlyFleet in PlayerFleetData.FriendlyFleets.Split(","))
            {
                if (friendlyFleet == "")
                    continue;

                FF_AddFriendlyFleet(friendlyFleet);
            }
        }
    }

    /// <summary>
    /// Creates one row from the hidden draft and trims the tag, so entries such as " DEF" from
    /// "ABC, DEF" show without the leading space.
    /// </summary>
    private void FF_AddFriendlyFleet(string fleettag)
    {
        // Instantiate Draft
        var newApplicant = Instantiate(FF_DraftGO, FF_ParentGO.transform);
        
        newApplicant.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = fleettag.Trim();

        newApplicant.SetActive(true);
    }
    
    /// <summary>
    /// Runs on the server. It records which id belongs to a tag so that SenderInFleet can match a
    /// player's fleet tag to the fleetid a command names.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void SyncNewFleetCMD(string tag, int id)
    {
        FleetIDDictionary[tag] = id;
    }

  
    #region FleetFunctions
    
    // Get Connected Player
    [Command(requiresAuthority = false)]
    public void GetActivePlayers(GameObject player)
    {
        // Get All Connected Player
        ServerManager.GetActivePlayers(player);
    }
    
    #endregion

    #region Pages

    // Page Settings
    public void ShowResultMessage(string message)
    {
        // Shows a message in the shared result popup until CloseResultGO hides it.
        ResultTextTMP.text = message;
        ResultGO.SetActive(true);
    }
    
    public void CloseResultGO()
    {
        ResultGO.SetActive(false);
    }

    /// <summary>
    /// CreateFleet and SearchFleet switch between the create form and the search form on the
    /// no-fleet page, and both hide any earlier search result.
    /// </summary>
    public void CreateFleet()
    {
        CreateFleetGO.SetActive(true);
        FleetFoundGO.SetActive(false);
            
        SearchFleetGO.SetActive(false);
        FleetFoundGO.SetActive(false);
    }

    public void SearchFleet()
    {
        CreateFleetGO.SetActive(false);
        FleetFoundGO.SetActive(false);
            
        SearchFleetGO.SetActive(true);
        FleetFoundGO.SetActive(false);
    }
    
    /// <summary>
    /// Each Open*Page method shows exactly one of the five in-fleet pages and hides the other four.
    /// </summary>
    public void OpenInformationPage()
    {
        InformationPageGO.SetActive(true);
        MembersPageGO.SetActive(false);
        DonationPageGO.SetActive(false);
        ApplicationPageGO.SetActive(false);
        FriendlyFleetsPageGO.SetActive(false);
    }
    
    public void OpenMembersPage()
    {
        InformationPageGO.SetActive(false);
        MembersPageGO.SetActive(true);
        DonationPageGO.SetActive(false);
        ApplicationPageGO.SetActive(false);
        FriendlyFleetsPageGO.SetActive(false);
    }
    
    public void OpenDonationPage()
    {
        InformationPageGO.SetActive(false);
        MembersPageGO.SetActive(false);
        DonationPageGO.SetActive(true);
        ApplicationPageGO.SetActive(false);
        FriendlyFleetsPageGO.SetActive(false);
    }
    
    public void OpenApplicationPage()
    {
        InformationPageGO.SetActive(false);
        MembersPageGO.SetActive(false);
        DonationPageGO.SetActive(false);
        ApplicationPageGO.SetActive(true);
        FriendlyFleetsPageGO.SetActive(false);
    }

    public void OpenFriendlyFleetsPage()
    {
        InformationPageGO.SetActive(false);
        MembersPageGO.SetActive(false);
        DonationPageGO.SetActive(false);
        ApplicationPageGO.SetActive(false);
        FriendlyFleetsPageGO.SetActive(true);
    }
    
    #endregion
    
    // Create A Fleet
    public void CreateFleetVoid()
    {
        // Runs the client-side checks before any request: both fields must be non-empty, the name
        // must be 3 to 20 characters and the tag 1 to 4. For example, "AB" fails the name check
        // and "FLEET" fails the tag check.
        string fleetName = CreateFleetFleetNameInputField.text;
        string fleetTag = CreateFleetFleetTagInputField.text;

        // Name and tag can't be empty.
        if (string.IsNullOrEmpty(fleetName) || string.IsNullOrEmpty(fleetTag))
        {
            ShowResultMessage(CanvasController.Localize("FleetNameTagEmpty"));
            return;
        }

        // Fleet Name can't be more than 20 and less than 3 char.
        if (fleetName.Length < 3 || fleetName.Length > 20)
        {
            ShowResultMessage(CanvasController.Localize("FleetNameBetween"));
            return;
        }

        // Fleet Tag can't be more than 4 and less than 1 char.
        if (fleetTag.Length > 4 || fleetTag.Length < 1)
        {
            ShowResultMessage(CanvasController.Localize("FleetTagBetween"));
            return;
        }

        CreateFleetVoid(fleetName, fleetTag);
    }

    private void CreateFleetVoid(string fleetName, string fleetTag)
    {
        // The new fleet's leader is sent in the same "Id:Name" form that GetPlayerFleetRPC2 later
        // compares against.
        CanvasController.ClientSocketController.Send("create_fleet", JsonConvert.SerializeObject(new
        {
            name = fleetName,
            tag = fleetTag,
            leader = DatabaseController.Id.Value + ":" + DatabaseController.Name.Value,
        }), (response) => { CreateFleetVoidRPC(response);});
    }
    
    private void CreateFleetVoidRPC(string result)
    {
        // On failure, the data field holds a localization key, and it is shown through Localize.
        WebSocketResponse deserializedResult = JsonConvert.DeserializeObject<WebSocketResponse>(result);
        if (!deserializedResult.success)
        {
            ShowResultMessage(CanvasController.Localize(deserializedResult.data.ToString()));
            return;
        }
        
        CreateFleetFleetNameInputField.text = "";
        CreateFleetFleetTagInputField.text = "";
        
        FleetFoundGO.SetActive(false);
        SearchFleetGO.SetActive(false);
        FleetFoundGO.SetActive(false);
        CreateFleetGO.SetActive(true);

        NoFleetGO.SetActive(false);
        InFleetGO.SetActive(true);
        
        // Sets the flag before reloading, so the GetPlayerFleetRPC2 run that follows registers the
        // new tag and id on the server.
        isFleetCreated = true;
        GetPlayerFleet("Privkey");
    }

    private void CreateFleetCallback(string result)
    {
        ShowResultMessage(result);
    }

    public void SearchFleetVoid()
    {
        // The search text is sent under the field name "name", even though the form asks for a
        // tag.
        string fleetTag = SearchFleetInputField.text;

        CanvasController.ClientSocketController.Send("search_fleet", JsonConvert.SerializeObject(new
        {
            name = fleetTag,
        }), SearchFleetCallback);
    }

    private void SearchFleetCallback(string response)
    {
        WebSocketResponse deserializedResult = JsonConvert.DeserializeObject<WebSocketResponse>(response);
        
        if (deserializedResult.success)
        {
            FleetFoundGO.SetActive(true);
            FleetFoundFleetNameTMP.text = CanvasController.Localize("FleetFound") + SearchFleetInputField.text;
            // On success, data holds the fleet id as text. It is kept for MEM_ApplyFleet, and
            // int.Parse throws if the text is not a whole number.
            foundfleetid = int.Parse(deserializedResult.data.ToString());
        }
        else
        {
            ShowResultMessage(CanvasController.Localize("Fleet not found."));
            
            FleetFoundGO.SetActive(false);
            FleetFoundFleetNameTMP.text = "";
        }
    }

    public void OpenAnnouncementPage()
    {
        AnnouncementGO.SetActive(true);
    }

    // Close Announcement Page
    public void CloseAnnouncementPage()
    {
        AnnouncementGO.SetActive(false);
    }

    // Make Announcement to Members
    public void MakeAnnouncementVoid()
    {
        // Blank announcements are ignored. The author then gets a local confirmation instead of
        // the broadcast popup.
        if (string.IsNullOrEmpty(AnnouncementINP.text))
            return;
     
        MakeAnnouncementCMD(PlayerFleetData.Id,AnnouncementINP.text,CanvasController.PPlayerC.Name);
        
        AnnouncementINP.text = "";
        CanvasController.KillInfoTextWriter(CanvasController.Localize("AnnouncementMade"));
        AnnouncementGO.SetActive(false);
    }
    
    [Command(requiresAuthority = false)]
    private void MakeAnnouncementCMD(int fleetid, string announcement, string nickname)
    {
        // Runs on the server and relays the announcement to every client, and each client filters
        // it by fleet id.
        MakeAnnouncementRPC(fleetid, announcement, nickname);
    }
    
    // Fleet ID, Announcement. Shows the announcement to the other members of the fleet.
    [ClientRpc]
    private void MakeAnnouncementRPC(int fleetid, string announcement, string nickname)
    {
        // Clients with no fleet or another fleet's id drop the message, and the author is
        // recognized by Name alone and skipped.
        if (PlayerFleetData == null)
            return;
     
        if (PlayerFleetData.Id != fleetid) // We need to find the Team ID.
            return;
        
        // Whom made the announcement?
        if (nickname == CanvasController.PPlayerC.Name) // We don't need the announcement made by might self.
            return;

        AnnouncementMadeGO.SetActive(true);
        AnnouncementMadeTMP.text = CanvasController.Localize("AnnouncementMadeRPC", nickname, announcement);
    }

    public void CloseAnnouncementMadeGO()
    {
        AnnouncementMadeGO.SetActive(false);
    }

    public void INF_OpenEditPage(int id)
    {
        // Clears earlier listeners so the edit button runs only the field chosen last. Without
        // this, each opening would add another handler.
        INF_EditButton.GetComponent<Button>().onClick.RemoveAllListeners();
        INF_EditButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            INF_EditVoid(id);
        });
        
        INF_EditGO.SetActive(true);
    }
    
    public void INF_CloseEditPage()
    {
        INF_EditGO.SetActive(false);
    }
    
    public void INF_EditVoid(int id)
    {
        // 1 changes the name, 2 the tag and 3 the description. Any other id does nothing, but the
        // input is still cleared.
        switch (id)
        {
            case 1:
                ChangeFleetName(INF_EditInputField.text);
                break;
            case 2:
                INF_ChangeFleetTag(INF_EditInputField.text);
                break;
            case 3:
                INF_ChangeFleetDescription(INF_EditInputField.text);
                break;
        }

        INF_EditInputField.text = "";
    }

    #region Fleet Main Settings
    
    // Fleet Name Change
    public void ChangeFleetName(string name)
    {
        // Repeats the 3-to-20 rule from creation, and an empty name is silently ignored.
        if (string.IsNullOrEmpty(name))
            return;

        if (name.Length < 3 || name.Length > 20)
        {
            CanvasController.KillInfoTextWriter(CanvasController.Localize("FleetNameBetween"));
            return;
        }

        INF_EditGO.SetActive(false);
        // The callback receives only the backend reply, so the requested name is kept here until
        // the reply arrives.
        changefleetname = name;
        
        CanvasController.ClientSocketController.Send("change_fleet_name", JsonConvert.SerializeObject(new
        {
            fleetID = PlayerFleetData.Id,
            fleetName = name,
        }), ChangeFleetNameCallback);
    }

    private void ChangeFleetNameCallback(string response)
    {
        WebSocketResponse deserializedResult = JsonConvert.DeserializeObject<WebSocketResponse>(response);
        
        if (deserializedResult.success)
        {
            // The change is broadcast only after the backend accepts it, and every client of the
            // fleet then updates its name label.
            ChangeFleetNameCMD(PlayerFleetData.Id, changefleetname);
        }
        else
        {
            ShowResultMessage(CanvasController.Localize(deserializedResult.data.ToString()));
        }
    }
    
    [Command(requiresAuthority = false)]
    private void ChangeFleetNameCMD(int fleetid, string name)
    {
        ChangeFleetNameRPC(fleetid, name);
    }

    [ClientRpc]
    private void ChangeFleetNameRPC(int fleetid, string name)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid)
            return;
        
        PlayerFleetData.Name = name;
        INF_FleetName.text = name;
    }
    
    // Fleet Tag Change
    public void INF_ChangeFleetTag(string tag)
    {
        // The tag must be 1 to 4 characters, the same rule as at creation.
        if (string.IsNullOrEmpty(tag))
            return;

        if (tag.Length < 1 || tag.Length > 4)
        {
            CanvasController.KillInfoTextWriter(CanvasController.Localize("FleetTagBetween"));
            return;
        }

        INF_EditGO.SetActive(false);
        changefleettag = tag;
        
        // Sends both the current tag and the new one, since the current one is still in
        // PlayerFleetData until the broadcast.
        CanvasController.ClientSocketController.Send("change_fleet_tag", JsonConvert.SerializeObject(new
        {
            fleetID = PlayerFleetData.Id,
            fleetTag = PlayerFleetData.Tag,
            newFleetTag = tag,
        }), ChangeFleetTagCallback);
    }

    // Unique Id'ye göre Fleet Tag ayarlyoruz.
    private void ChangeFleetTagCallback(string response)
    {
        WebSocketResponse deserializedResult = JsonConvert.DeserializeObject<WebSocketResponse>(response);
        
        if (deserializedResult.success)
        {
            // PlayerFleetData.Tag still holds the old tag here, and the server uses it to find the
            // island maps to rewrite.
            ChangeFleetTagCMD(PlayerFleetData.Id, PlayerFleetData.Tag, changefleettag);
        }
        else
        {
            ShowResultMessage(CanvasController.Localize(deserializedResult.data.ToString()));
        }
    }
    
    [Command(requiresAuthority = false)]
    private void ChangeFleetTagCMD(int fleetid, string oldtag, string newtag)
    {
        // Every island map owned under the old tag gets the new tag, and the new tag is mapped to
        // the fleet id when at least one island matches.
        foreach (IslandMap islandmap in IslandMaps)
        {
            if (islandmap.Tag == oldtag)
            {
                islandmap.NetworkTag = newtag;
                
                FleetIDDictionary[newtag] = fleetid;
            }
        }
        
        ChangeFleetTagRPC(fleetid, newtag);
    }

    [ClientRpc]
    private void ChangeFleetTagRPC(int fleetid, string tag)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid) // We need to find the Team ID
            return;
        
        // Each client in the fleet updates its own player's tag on the server, in its local copy
        // and in the nickname display.
        CanvasController.PPlayerC.SetterFleetCMD(tag);
        PlayerFleetData.Tag = tag;
        
        INF_FleetTag.text = tag;
        
        CanvasController.PPlayerC.NetworkFleet = PlayerFleetData.Tag;
        CanvasController.PPlayerC.NicknameHookLocal();
    }
    
    // Fleet Description Change
    public void INF_ChangeFleetDescription(string description)
    {
        if (string.IsNullOrEmpty(description))
            return;

        INF_EditGO.SetActive(false);
        
        // Sent with no callback, and the change is broadcast at once without waiting for the
        // backend's answer.
        CanvasController.ClientSocketController.Send("change_fleet_description", JsonConvert.SerializeObject(new
        {
            fleetID = PlayerFleetData.Id,
            fleetDescription = description
        }), null);
        ChangeFleetDescriptionCMD(PlayerFleetData.Id, description);
    }
    
    [Command(requiresAuthority = false)]
    private void ChangeFleetDescriptionCMD(int fleetid, string description)
    {
        ChangeFleetDescriptionRPC(fleetid, description);
    }

    [ClientRpc]
    private void ChangeFleetDescriptionRPC(int fleetid, string description)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid) // We need to find the Team ID
            return;
        
        PlayerFleetData.Description = description;
        INF_Description.text = description;
    }
    
    #endregion
    
    #region Fleet Members Settings

    /// <summary>
    /// Expects the full "id:name" string. It shows the name part and keeps the full string for
    /// MEM_ChangeRoleVoid.
    /// </summary>
    public void MEM_OpenEditPage(string nickname)
    {
        ChangeRolePlayerName = nickname;
        
        MEM_EditNicknameTMP.text = nickname.Split(":")[1];
        
        MEM_EditGO.SetActive(true);
    }
    
    public void MEM_CloseEditPage(string nickname)
    {
        ChangeRolePlayerName = "";
        MEM_EditGO.SetActive(false);
    }

    public void OpenLeaveControlVoid()
    {
        // The leader may open the leave dialog only when the count is exactly 1; with 3 members
        // counted, the leader gets the warning instead.
        if (IsLeader && PlayerFleetData.TotalMemberCount != 1)
        {
            CanvasController.KillInfoTextWriter("Leader can't leave from fleet!");
            return;
        }
        
        LeaveControlGO.SetActive(true);
    }

    public void CloseLeaveControlVoid()
    {
        LeaveControlGO.SetActive(false);
    }

    /// <summary>
    /// The button's GameObject name is the role that gets sent: the RPC acts on "Leader",
    /// "CoLeader" or "Member". The chosen button is tinted dark red and the previous one is reset
    /// to white.
    /// </summary>
    public void MEM_ChangeRoleButtonVoid(Button button)
    {
        if (ChangeRolePreviousButton != null)
            ChangeRolePreviousButton.color = new Color32(255,255,255,255);
        
        ChangeRoleRoleName = button.name;
        
        ChangeRolePreviousButton = button.gameObject.GetComponent<Image>();
        
        ChangeRolePreviousButton.color = new Color32(135, 6, 0, 255);
    }
    
    public void MEM_ChangeRoleVoid()
    {
        // Only the leader may change roles, and co-leaders get the no-permission message.
        if (!IsLeader)
        {
            CanvasController.KillInfoTextWriter(CanvasController.Localize("NoPermission"));
            return;
        }
        
        // The success message and closing of the panel happen before any reply, since both
        // requests are sent with no callback.
        CanvasController.KillInfoTextWriter(CanvasController.Localize("RoleChangedSuccessfuly"));

        MEM_EditGO.SetActive(false);
        
        // A new leader goes through its own backend request, and every other role name goes to
        // change_role.
        if (ChangeRoleRoleName == "Leader")
        {
            CanvasController.ClientSocketController.Send("change_fleet_leader", JsonConvert.SerializeObject(new
            {
                fleetID = PlayerFleetData.Id,
                nickname = ChangeRolePlayerName,
            }), null);
        }
        else
        {
            CanvasController.ClientSocketController.Send("change_role", JsonConvert.SerializeObject(new
            {
                fleetID = PlayerFleetData.Id,
                role = ChangeRoleRoleName,
                nickname = ChangeRolePlayerName,
            }), null);
        }
        
        MEM_ChangeRoleCMD(PlayerFleetData.Id, ChangeRoleRoleName, ChangeRolePlayerName);
    }
    
    [Command(requiresAuthority = false)]
    public void MEM_ChangeRoleCMD(int fleetid, string role, string nickname, NetworkConnectionToClient sender = null)
    {
        // Role changes are relayed only when the sending player's fleet maps to fleetid.
        // Mismatched commands are dropped without a message.
        if (!SenderInFleet(sender, fleetid))
            return;
        MEM_ChangeRoleRPC(fleetid, role, nickname);
    }

    [ClientRpc]
    private void MEM_ChangeRoleRPC(int fleetid, string role, string nickname)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid) // We need to find the Team ID
            return;
        
        // The player whose role changed is matched by the id part of "id:name" and is sent to the
        // restart page.
        if (nickname.Split(":")[0] == CanvasController.Player.GetComponent<Player>().Id.ToString()) // Check if the local player is the one whose role changed
        {
            NoFleetGO.SetActive(false);
            InFleetGO.SetActive(false);
            RestartGO.SetActive(true);
            AnnouncementMadeGO.SetActive(true);
            AnnouncementMadeTMP.text = CanvasController.Localize("RestartGameTakeEffect");
        }
        
        // The new leader's entry is removed from both lists, the old leader is also sent to the
        // restart page, and the two rows swap leader and co-leader markers.
        if (role == "Leader")
        {
            var previousLeader = PlayerFleetData.Leader;
            // Replace removes the text but leaves its commas, so "3:Bo,12:Ann" becomes "3:Bo,".
            // The resulting empty entries are skipped by MEM_AddMember on a later load.
            PlayerFleetData.Members =  PlayerFleetData.Members.Replace( nickname, "" );
            PlayerFleetData.CoLeaders =  PlayerFleetData.CoLeaders.Replace( nickname, "" );

            if (previousLeader.Split(":")[0] == CanvasController.Player.GetComponent<Player>().Id.ToString())
            {
                NoFleetGO.SetActive(false);
                InFleetGO.SetActive(false);
                RestartGO.SetActive(true);
                AnnouncementMadeGO.SetActive(true);
                AnnouncementMadeTMP.text = CanvasController.Localize("RestartGameTakeEffect");
            }
            
            PlayerFleetData.Leader = nickname;
            // Rows are found by their GameObject name, which MEM_AddMember sets to the full
            // "id:name", so both rows must already exist under those exact names.
            var previousLeaderObject = MEM_MemberParentGO.transform.Find(previousLeader).gameObject;
            var nextLeaderObject = MEM_MemberParentGO.transform.Find(nickname).gameObject;

            previousLeaderObject.transform.Find("RoleLeader").gameObject.SetActive(false);
            previousLeaderObject.transform.Find("RoleCoLeader").gameObject.SetActive(true);
            previousLeaderObject.transform.Find("RoleUser").gameObject.SetActive(false);
            
            nextLeaderObject.transform.Find("RoleLeader").gameObject.SetActive(true);
            nextLeaderObject.transform.Find("RoleCoLeader").gameObject.SetActive(false);
            nextLeaderObject.transform.Find("RoleUser").gameObject.SetActive(false);
        }
        else if (role == "CoLeader")
        {
            // Moves the player's entry from Members to CoLeaders and shows the co-leader marker on
            // the row.
            PlayerFleetData.Members =  PlayerFleetData.Members.Replace( nickname, "" );
            PlayerFleetData.CoLeaders += "," + nickname;
            var ChangeRoleTargetObject = MEM_MemberParentGO.transform.Find(nickname).gameObject;
            
            ChangeRoleTargetObject.transform.Find("RoleLeader").gameObject.SetActive(false);
            ChangeRoleTargetObject.transform.Find("RoleCoLeader").gameObject.SetActive(true);
            ChangeRoleTargetObject.transform.Find("RoleUser").gameObject.SetActive(false);
        }
        else if (role == "Member")
        {
            // Moves the player's entry from CoLeaders to Members and shows the plain member
            // marker.
            PlayerFleetData.CoLeaders =  PlayerFleetData.CoLeaders.Replace( nickname, "" );
            PlayerFleetData.Members +=  "," + nickname;
            
            var ChangeRoleTargetObject = MEM_MemberParentGO.transform.Find(nickname).gameObject;

            ChangeRoleTargetObject.transform.Find("RoleLeader").gameObject.SetActive(false);
            ChangeRoleTargetObject.transform.Find("RoleCoLeader").gameObject.SetActive(false);
            ChangeRoleTargetObject.transform.Find("RoleUser").gameObject.SetActive(true);
        }

        // A role change does not change the count, so this only rewrites the same label.
        INF_FleetMembers.text = PlayerFleetData.TotalMemberCount + " / 75";
    }

    // When a user kicked, we need remove it from same places
    public void MEM_KickPlayer(string id, string nickname)
    {
        // The id argument is the id part of nickname. Only the full "id:name" goes to the backend
        // and the row lookup.
        CanvasController.ClientSocketController.Send("kick_fleet", JsonConvert.SerializeObject(new
        {
            fleetID = PlayerFleetData.Id,
            nickname = nickname,
        }), null);
        MEM_KickPlayerCMD(PlayerFleetData.Id, nickname, id);
    }
    
    [Command(requiresAuthority = false)]
    public void MEM_KickPlayerCMD(int fleetid, string nickname, string pid, NetworkConnectionToClient sender = null)
    {
        if (!SenderInFleet(sender, fleetid))
            return;
        // Relayed to every client after the sender's fleet check.
        MEM_KickPlayerRPC(fleetid, nickname);
    }
    
    [ClientRpc]
    private void MEM_KickPlayerRPC(int fleetid, string nickname)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid) // We need to find the Team ID
            return;
        
        // The count is lowered and the row named after the full "id:name" is removed. If the
        // kicked player is this client, the whole fleet state is cleared.
        PlayerFleetData.TotalMemberCount--;
        
        INF_FleetMembers.text = PlayerFleetData.TotalMemberCount + " / 75";
        
        Destroy(MEM_MemberParentGO.transform.Find(nickname).gameObject);
        
        // Clears the kicked player's local copy, the page, the networked fleet tag and the
        // database field, just as a leave does.
        if (nickname == CanvasController.PPlayerC.Id + ":" + CanvasController.PPlayerC.Name)
        {
            PlayerFleetData = null;
            
            NoFleetGO.SetActive(true);
            InFleetGO.SetActive(false);
            
            CanvasController.PPlayerC.NetworkFleet = null;
            CanvasController.PPlayerC.SetterFleetCMD("");
            
            DatabaseController.Fleet = "";
        }
    }

    public void MEM_LeaveFleet()
    {
        // Removal goes to the backend with no callback. The dialog closes and every client of the
        // fleet is told to drop the row.
        CanvasController.ClientSocketController.Send("leave_fleet", JsonConvert.SerializeObject(new
        {
            fleetID = PlayerFleetData.Id,
            nickname = DatabaseController.Id.Value + ":" + DatabaseController.Name.Value,
        }), null);
        CloseLeaveControlVoid();
        MEM_LeaveFleetCMD(PlayerFleetData.Id, DatabaseController.Id.Value + ":" + DatabaseController.Name.Value);
    }
    
    [Command(requiresAuthority = false)]
    public void MEM_LeaveFleetCMD(int fleetid, string nickname)
    {
        MEM_LeaveFleetRPC(fleetid, nickname);
    }
    
    [ClientRpc]
    private void MEM_LeaveFleetRPC(int fleetid, string nickname)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid)  // We need to find the Team ID
            return;
        
        // The row must exist under the full "id:name" name, or the lookup throws.
        Destroy(MEM_MemberParentGO.transform.Find(nickname).gameObject);
        
        PlayerFleetData.TotalMemberCount--;
        
        INF_FleetMembers.text = PlayerFleetData.TotalMemberCount + " / 75";
        
        // Only the player who left resets to the no-fleet page; the other members keep their
        // screen with one row less.
        if (nickname == CanvasController.PPlayerC.Id + ":" + CanvasController.PPlayerC.Name)
        {
            PlayerFleetData = null;
            
            NoFleetGO.SetActive(true);
            InFleetGO.SetActive(false);
            
            DatabaseController.Fleet = "";
            
            CanvasController.PPlayerC.NetworkFleet = null;
            CanvasController.PPlayerC.SetterFleetCMD("");
        }
    }

    public void MEM_ApplyFleet()
    {
        // The confirmation is shown before the reply. The target is the id from the last
        // successful search.
        ShowResultMessage(CanvasController.Localize("ApplicationSent"));
        CanvasController.ClientSocketController.Send("apply_fleet", JsonConvert.SerializeObject(new
        {
            fleetID = foundfleetid,
            nickname = CanvasController.PPlayerC.Id + ":" + CanvasController.PPlayerC.Name, 

        }), MEM_ApplyFleetCallback);
    }

    private void MEM_ApplyFleetCallback(string response)
    {
        WebSocketResponse deserializedResult = JsonConvert.DeserializeObject<WebSocketResponse>(response);
        
        if (deserializedResult.success)
        {
            // After the backend accepts the application, clients in that fleet get a new applicant
            // row, and the search result is cleared.
            MEM_ApplyFleetCMD(foundfleetid, CanvasController.PPlayerC.Id + ":" + CanvasController.PPlayerC.Name);
            FleetFoundGO.SetActive(false);
            SearchFleetInputField.text = "";
        }
    }
    
    [Command(requiresAuthority = false)]
    public void MEM_ApplyFleetCMD(int fleetid, string nickname)
    {
        MEM_ApplyFleetRPC(fleetid, nickname);
    }

    [ClientRpc]
    private void MEM_ApplyFleetRPC(int fleetid, string nickname)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid)
            return;
        
        // The applicant is appended to the applied list and a row is added to the application
        // page.
        PlayerFleetData.AppliedMembers += "," + nickname;
        ADD_AddAppliedMember(nickname);
    }
    
    #endregion

    #region Fleet Application Settings
    public void APP_AcceptPlayer(string nickname)
    {
        // Accepting stops at 75 counted members, the same cap the member label shows.
        if (PlayerFleetData.TotalMemberCount >= 75)
            return;
        
        CanvasController.ClientSocketController.Send("accept_fleet", JsonConvert.SerializeObject(new
        {
            fleetID = PlayerFleetData.Id,
            nickname = nickname
        }), null);
        
        APP_AcceptPlayerCMD(PlayerFleetData.Id, nickname);
    }

    [Command(requiresAuthority = false)]
    private void APP_AcceptPlayerCMD(int fleetid, string nickname)
    {
        // The id part of "id:name" is used to find the player's object, which is expected to be
        // named "P" followed by that id.
        var PID = nickname.Split(":")[0];

        // NetworkServer.connections is a dictionary. When nothing matches, FirstOrDefault returns
        // a default pair whose Value is null, which the next check relies on.
        var targetPlayer = NetworkServer.connections.FirstOrDefault(c => c.Value != null &&
                                                                   c.Value.identity != null &&
                                                                   c.Value.identity.gameObject != null &&
                                                                   c.Value.identity.gameObject.name == "P" + PID);
        
        // An online applicant is marked online in every member's list and is also told directly to
        // reload the fleet record. An offline applicant only gets the row.
        if (targetPlayer.Value != null)
        {
            APP_AcceptPlayerRPC(fleetid, nickname, true);
            APP_AcceptPlayerTRPC(targetPlayer.Value);
        }
        else
        {
            APP_AcceptPlayerRPC(fleetid, nickname, false);
        }
    }

    [ClientRpc]
    private void APP_AcceptPlayerRPC(int fleetid, string nickname, bool onlineState)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid)
            return;

        // Moves the name from the applied list to the member list and removes the application row
        // if this client has one.
        PlayerFleetData.Members +=  ","+nickname;
        
        PlayerFleetData.AppliedMembers =  PlayerFleetData.AppliedMembers.Replace( nickname, "" );
        
        var Target = APP_MemberParentGO.transform.Find(nickname);

        if (Target != null)
            Destroy( Target.gameObject );
        
        // Role 3 as a member row. MEM_AddMember raises TotalMemberCount, so the label below shows
        // the new total.
        MEM_AddMember(nickname,3,true,true, false, onlineState:onlineState);
        
        INF_FleetMembers.text = PlayerFleetData.TotalMemberCount + " / 75";
    }

    [TargetRpc]
    private void APP_AcceptPlayerTRPC(NetworkConnectionToClient conn)
    {
        // Runs only on the accepted player's client and reloads the record through that client's
        // own local player, so that player switches to the in-fleet page.
        NetworkClient.localPlayer.GetComponent<Player>().CanvasController.FleetController.GetPlayerFleet("Privkey");
    }

    public void APP_RejectPlayer(string nickname)
    {
        // Sent with no callback, and the row is removed from every member's application page at
        // once.
        CanvasController.ClientSocketController.Send("reject_fleet", JsonConvert.SerializeObject(new
        {
            fleetID = PlayerFleetData.Id,
            nickname = nickname
        }), null);
        
        APP_RejectPlayerCMD(PlayerFleetData.Id, nickname);
    }
    
    [Command(requiresAuthority = false)]
    public void APP_RejectPlayerCMD(int fleetid, string nickname)
    {
        APP_RejectPlayerRPC(fleetid, nickname);
    }

    [ClientRpc]
    private void APP_RejectPlayerRPC(int fleetid, string nickname)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid)
            return;

        // The application row must exist under the full "id:name" name on each client that
        // receives this, or the lookup throws.
        Destroy(APP_MemberParentGO.transform.Find(nickname).gameObject);
    }
    
    #endregion
    
    #region Fleet Donation Settings
    
    public void DON_SendGoldDonation(TMP_InputField inputField)
    {
        // Empty, non-numeric and non-positive amounts all reset the field to "0" and send nothing.
        // For example, "-5" parses and then fails the positive check.
        if (string.IsNullOrEmpty(inputField.text))
        {
            inputField.text = "0";
            return;
        }
        
        if (!int.TryParse(inputField.text, out int result))
        {
            inputField.text = "0";
            return;
        }
        
        if (int.Parse(inputField.text) <= 0)
        {
            inputField.text = "0";
            return;
        }
        
        // The donation continues only when PriceChecker returns exactly 123456789 for this gold
        // amount; any other result shows the not-enough message.
        if (CanvasController.PPlayerC.PriceChecker(int.Parse(inputField.text), 0) != 123456789)
        {
            CanvasController.KillInfoTextWriter("Not enough gold!");
            inputField.text = "0";
            return;
        }

        CanvasController.ClientSocketController.Send("donate_gold", JsonConvert.SerializeObject(new
        {
            amountGold = result,
            fleetID = PlayerFleetData.Id,
            nickname = CanvasController.PPlayerC.Id + ":" + CanvasController.PPlayerC.Name
        }), null);
        // The local balance is lowered and saved right after the request is sent, without waiting
        // for a reply.
        CanvasController.DatabaseController.Gold -= int.Parse(inputField.text);
        CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Gold,"Gold" );
        // Broadcasts the donation so that every client of the fleet adds to its total and its
        // history list.
        DON_SendGoldDonationCMD(int.Parse(inputField.text), PlayerFleetData.Id, CanvasController.PPlayerC.Id  + ":" + CanvasController.PPlayerC.Name);
        CanvasController.KillInfoTextWriter("You donated " + inputField.text + " gold!");
        inputField.text = "";
        
    }
    
    [Command(requiresAuthority = false)]
    public void DON_SendGoldDonationCMD(int amount, int fleetid, string nickname, NetworkConnectionToClient sender = null)
    {
        // For donations, the nickname must also equal the sender's own "Id:Name" before the server
        // relays it.
        if (!SenderInFleet(sender, fleetid, nickname))
            return;
        DON_SendGoldDonationRPC(fleetid, nickname, amount);
    }
    
    /// <summary>
    /// Lets server code broadcast a donation to the fleet without going through a client command or
    /// the sender check.
    /// </summary>
    [Server]
    public void DON_SendGoldDonationSERVER(int amount,int fleetid, string nickname)
    {
        DON_SendGoldDonationRPC( fleetid,  nickname,  amount);
    }
    
    [ClientRpc]
    private void DON_SendGoldDonationRPC(int fleetid, string nickname, int amount)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid) // We need to find the Team ID
            return;
        
        // Adds to the local copy and refreshes both gold labels with the same dot-grouped format
        // used at load.
        PlayerFleetData.Gold += amount;
        
        DON_GoldText.text = PlayerFleetData.Gold.ToString("#,0").Replace(',', '.');
        CanvasController.FleetUpgradeGoldValueTMP.text = PlayerFleetData.Gold.ToString("#,0").Replace(',', '.');
        
        // The row uses type 0 for gold and splits "id:name" into the id and name fields.
        DON_AddDonationMember(0, nickname.Split(":")[0], nickname.Split(":")[1], amount.ToString());
    }
    
    public void DON_SendPearlDonation(TMP_InputField inputField)
    {
        if (string.IsNullOrEmpty(inputField.text))
        {
            inputField.text = "0";
            return;
        }
        
        if (!int.TryParse(inputField.text, out int result))
        {
            inputField.text = "0";
            return;
        }
        
        if (int.Parse(inputField.text) <= 0)
        {
            inputField.text = "0";
            return;
        }

        // Same flow as gold, with the pearl amount in PriceChecker's second argument.
        if (CanvasController.PPlayerC.PriceChecker(0, int.Parse(inputField.text)) != 123456789)
        {
            CanvasController.KillInfoTextWriter("Not enough pearl!");
            inputField.text = "0";
            return;
        }

        CanvasController.ClientSocketController.Send("donate_pearl", JsonConvert.SerializeObject(new
        {
            amountPearl = result,
            fleetID = PlayerFleetData.Id,
            nickname = CanvasController.PPlayerC.Id + ":" + CanvasController.PPlayerC.Name
        }), null);
        CanvasController.DatabaseController.Pearl -= int.Parse(inputField.text);
        CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Pearl, "Pearl");
        DON_SendPearlDonationCMD(int.Parse(inputField.text), PlayerFleetData.Id, CanvasController.PPlayerC.Id + ":" + CanvasController.PPlayerC.Name);
        CanvasController.KillInfoTextWriter("You donated " + inputField.text + " crystal!");
        inputField.text = "";
    }
    
    [Command(requiresAuthority = false)]
    public void DON_SendPearlDonationCMD(int amount, int fleetid, string nickname, NetworkConnectionToClient sender = null)
    {
        if (!SenderInFleet(sender, fleetid, nickname))
            return;
        DON_SendPearlDonationRPC(fleetid, nickname, amount);
    }

    // A fleet command counts only from a player of that fleet, under his own "id:name" where it names one.
    // Mirror gives the sender of a command that came from a client.
    private bool SenderInFleet(NetworkConnectionToClient sender, int fleetid, string nickname = null)
    {
        // A null sender passes the check. The fleet and name checks run only when a connection is
        // given.
        if (sender == null)
            return true;
        Player player = sender.identity != null ? sender.identity.GetComponent<Player>() : null;
        // For example, with player Fleet "ABC", FleetIDDictionary["ABC"] = 7, Id 12 and Name
        // "Ann", fleetid 7 with nickname "12:Ann" passes. Fleetid 8, nickname "13:Bob", or a tag
        // absent from the dictionary each fail.
        return player != null && player.Fleet != null && FleetIDDictionary.TryGetValue(player.Fleet, out int id) && id == fleetid
            && (nickname == null || nickname == player.Id + ":" + player.Name);
    }
    
    [Server]
    public void DON_SendPearlDonationSERVER(int amount,int fleetid, string nickname)
    {
        DON_SendPearlDonationRPC( fleetid,  nickname,  amount);
    }
    
    [ClientRpc]
    private void DON_SendPearlDonationRPC(int fleetid, string nickname, int amount)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid) // We need to find the Team ID
            return;
        
        PlayerFleetData.Pearl += amount;
        
        DON_PearlText.text = PlayerFleetData.Pearl.ToString("#,0").Replace(',', '.');
        CanvasController.FleetUpgradePearlValueTMP.text = PlayerFleetData.Pearl.ToString("#,0").Replace(',', '.');
        
        DON_AddDonationMember(1, nickname.Split(":")[0], nickname.Split(":")[1], amount.ToString());
    }
    
    #endregion
    
    #region Helper Functions

    /// <summary>
    /// Adds one member row and counts it. The role selects the marker child, the flags pick the
    /// buttons, and the row is named after the full "id:name" so that later updates can find it.
    /// </summary>
    public void MEM_AddMember(string nicknamefull, int role, bool online, bool isMember, bool isLeaderMember, int index = 99, bool onlineState = false)
    {
        if (nicknamefull == null)
            return;
        
        if (nicknamefull == "")
            return;

        // A row with this name already exists, so the entry is skipped and the count is not raised
        // again.
        if (MEM_MemberParentGO.transform.Find(nicknamefull) != null)
            return;

        PlayerFleetData.TotalMemberCount++;
        
        var Member = Instantiate(MEM_MemberDraftGO, MEM_MemberParentGO.transform);
        Member.SetActive(true);

        // 99 means append at the end of the list. Any other value moves the row to that position.
        if (index != 99)
        {
            Member.transform.SetSiblingIndex(index);
        }
        
        // The role is used as a child index (1 leader, 2 co-leader, 3 member as passed by this
        // class), and child 4 is enabled whenever online is true.
        Member.transform.GetChild(role).gameObject.SetActive(true);
        if (online)
        {
            Member.transform.GetChild(4).gameObject.SetActive(true);
        }

        // Needs a colon in the entry. The part before it is shown as Id and the part after it as
        // Name.
        var nickname = nicknamefull.Split(':')[0];
        var pname = nicknamefull.Split(':')[1];
        
        Member.transform.Find("Id").GetComponent<TextMeshProUGUI>().text = nickname;
        Member.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = pname;

        
        // Kaptan (IsLeader) ok
        if ((IsLeader || IsCoLeader) & isMember && !isLeaderMember) 
        {
            if (IsLeader)
            {
                Member.transform.Find("Role").gameObject.SetActive(true);
                Member.transform.Find("Role").gameObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    MEM_OpenEditPage(nicknamefull);
                });
            }

            // Kicking passes both the id part and the full "id:name" to MEM_KickPlayer.
            Member.transform.Find("Exit").gameObject.SetActive(true);
            Member.transform.Find("Exit").gameObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                MEM_KickPlayer(nickname, nicknamefull);
            });
        }
        // Kaptan (Is Leader) //OK, her şeyi çalıştırmaması gerek.
        else if (IsLeader && !isMember && !isLeaderMember)
        {
            if (IsLeader)
            {
                Member.transform.Find("Role").gameObject.SetActive(true);
                Member.transform.Find("Role").gameObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    MEM_OpenEditPage(nicknamefull);
                });
                
                Member.transform.Find("Exit").gameObject.SetActive(true);
                Member.transform.Find("Exit").gameObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    MEM_KickPlayer(nickname,nicknamefull);
                });
            }
        }
        // Member Part OK
        else
        {
            // Every other combination, including the leader's own row and any row viewed by a
            // plain member, hides both buttons.
            Member.transform.Find("Role").gameObject.SetActive(false);
            Member.transform.Find("Exit").gameObject.SetActive(false);
        }

        // Set only for players accepted while online, and it turns on the row's child named
        // "Online".
        if (onlineState)
        {
            Member.transform.Find("Online").gameObject.SetActive(true);
        }
        
        // The name is set last. Find calls in role change, kick, leave and duplicate checks all
        // rely on it equalling the full "id:name".
        Member.name = nicknamefull;
    }

    /// <summary>
    /// Builds one applicant row from an "id:name" entry, skipping null or empty entries.
    /// </summary>
    public void ADD_AddAppliedMember(string fullname)
    {
        if (fullname == null)
            return;
        
        if (fullname == "")
            return;

        var newMember = Instantiate(APP_MemberDraftGO, APP_MemberParentGO.transform);
        newMember.SetActive(true);
        
        var nickname = fullname.Split(':')[0];
        var pname = fullname.Split(':')[1];
        newMember.transform.Find("Id").GetComponent<TextMeshProUGUI>().text = nickname;
        newMember.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = pname;
        
        // Accept and Reject are wired only for the leader and co-leaders, so the same row shown to
        // a plain member does nothing when clicked.
        if (IsLeader || IsCoLeader)
        {
            newMember.transform.Find("Accept").gameObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                APP_AcceptPlayer(fullname);
            });
            newMember.transform.Find("Reject").gameObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                APP_RejectPlayer(fullname);
            });
        }
        
        // Accept and reject RPCs find this row by the full "id:name".
        newMember.name = fullname;
    }
    
    /// <summary>
    /// Adds one donation row showing the id in gold-coloured rich text, then the name and the
    /// amount.
    /// </summary>
    public void DON_AddDonationMember(int donationType, string id ,string nickname, string amount)
    {
        if (nickname == null || nickname == "")
            return;
        
        var newMember = Instantiate(DON_MemberDraftGO, DON_MemberParentGO.transform);
        newMember.SetActive(true);
        
        newMember.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = "<color=#C89032>[" + id + "]</color> " +  nickname;
        newMember.transform.Find("Amount").gameObject.GetComponent<TextMeshProUGUI>().text = amount;
        
        newMember.name = nickname;
        
        // Type 0 shows the gold icon and type 1 the pearl icon. Any other value shows neither.
        switch (donationType)
        {
            case 0:
                newMember.transform.Find("Gold").gameObject.SetActive(true);
                break;
            case 1:
                newMember.transform.Find("Pearl").gameObject.SetActive(true);
                break;
        }
        
        // Each new row moves to the top. When the stored history loads in order, the last entry
        // ends up first.
        newMember.transform.SetSiblingIndex(0);
    }
    
    #endregion

    #region Friendly Fleet

    public void AddFriendlyFleetUI()
    {
        // An empty tag is ignored. The backend answers with the fleet's full updated friendly
        // list.
        var fleettag = AddFriendlyFleetInputField.text;
        
        if (string.IsNullOrEmpty(fleettag))
            return;
        
        CanvasController.ClientSocketController.Send("add_friendly_fleet", JsonConvert.SerializeObject(new
        {
            fleetID = PlayerFleetData.Id,
            tag = fleettag,
        }), AddFriendlyFleetCallback);
    }
    
    private void AddFriendlyFleetCallback(string response)
    {
        // Deserialize the response
        WebSocketResponse deserializedResult = JsonConvert.DeserializeObject<WebSocketResponse>(response);
        
        if (deserializedResult.success)
        {
            // The data is the whole comma-separated list, not only the added tag, and each client
            // replaces its copy with it.
            AddFriendlyFleetCMD(PlayerFleetData.Id, deserializedResult.data.ToString());
        }
    }

    [Command(requiresAuthority = false)]
    private void AddFriendlyFleetCMD(int fleetid, string friendlyFleets)
    {
        AddFriendlyFleetRPC(fleetid, friendlyFleets);
    }
    
    [ClientRpc]
    private void AddFriendlyFleetRPC(int fleetid, string friendlyFleets)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid) // We need to find the Team ID
            return;
        
        // Replaces the stored list and rebuilds the rows from scratch, keeping the "Draft" child
        // and skipping empty entries.
        PlayerFleetData.FriendlyFleets = friendlyFleets;

        foreach (Transform child in FF_ParentGO.transform) {
            if (child.gameObject.name != "Draft")
            {
                Destroy(child.gameObject);
            }
        }

        foreach (var friendlyFleet in PlayerFleetData.FriendlyFleets.Split(","))
        {
            if (friendlyFleet == "")
                continue;
            
            FF_AddFriendlyFleet(friendlyFleet);
        }
    }

    public void RemoveFriendlyFleet(TextMeshProUGUI tag)
    {
        // The label text is trimmed so it matches the stored tag without the space
        // FF_AddFriendlyFleet removed for display.
        if (string.IsNullOrEmpty(tag.text))
            return;
        
        CanvasController.ClientSocketController.Send("remove_friendly_fleet", JsonConvert.SerializeObject(new
        {
            fleetID = PlayerFleetData.Id,
            tag = tag.text.Trim(),
        }), RemoveFriendlyFleetCallback);
    }
    
    private void RemoveFriendlyFleetCallback(string response)
    {
        // Deserialize the response
        WebSocketResponse deserializedResult = JsonConvert.DeserializeObject<WebSocketResponse>(response);
        
        if (deserializedResult.success)
        {
            // The reply data is the full list left after removal, and it is rebuilt the same way
            // as after an add.
            RemoveFriendlyFleetCMD(PlayerFleetData.Id, deserializedResult.data.ToString());
        }
    }
    
    [Command(requiresAuthority = false)]
    private void RemoveFriendlyFleetCMD(int fleetid, string friendlyFleets)
    {
        RemoveFriendlyFleetRPC(fleetid, friendlyFleets);
    }
    
    [ClientRpc]
    private void RemoveFriendlyFleetRPC(int fleetid, string friendlyFleets)
    {
        if (PlayerFleetData == null)
            return;
        
        if (PlayerFleetData.Id != fleetid) // We need to find the Team ID
            return;
        
        PlayerFleetData.FriendlyFleets = friendlyFleets;
        
        foreach (Transform child in FF_ParentGO.transform) {
            if (child.gameObject.name != "Draft")
            {
                Destroy(child.gameObject);
            }
        }

        foreach (var friendlyFleet in PlayerFleetData.FriendlyFleets.Split(","))
        {
            if (friendlyFleet == "")
                continue;
            
            FF_AddFriendlyFleet(friendlyFleet);
        }
    }
    
    #endregion
    
    #region FleetIDHandler

    /// <summary>
    /// Set only between a successful create and the next fleet load, so that the load registers the
    /// new tag on the server.
    /// </summary>
    private bool isFleetCreated = false;
    /// <summary>
    /// Fleet id from the last successful search, read by MEM_ApplyFleet and its callback.
    /// </summary>
    private int foundfleetid;

    /// <summary>
    /// Filled only on the server, by SyncNewFleetCMD and ChangeFleetTagCMD. It is a plain field and
    /// Mirror does not synchronize it, so SenderInFleet reads the server's copy.
    /// </summary>
    public Dictionary<string, int> FleetIDDictionary = new Dictionary<string, int>();
    
    /// <summary>
    /// changefleetname and changefleettag carry the requested values from the request to its
    /// callback, since the backend reply is checked only for success.
    /// </summary>
    private string changefleetname;
    private string changefleettag;
    
    #endregion
}
