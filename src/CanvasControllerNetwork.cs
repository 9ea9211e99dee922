/*
 * Client-side UI and network glue for one player, built on Mirror: it feeds a shared kill list,
 * runs market purchases, respawns the player, shows looked-up profiles, sends reports, redeems
 * codes and locates other players. A market purchase starts in MarketBuy on the client, which
 * checks the input, prices it locally and shows a click blocker. It then calls CMDMarketBuy so the
 * server reprices the order with ItemPriceReturner. The server answers the buying client with
 * SERVERMarketBuyRPC or SERVERMarketBuyFailedRPC, and the success handler reads the itemInfo and
 * count fields that MarketBuy left behind. Profile lookups and code redemption go through
 * CanvasController.ClientSocketController with callbacks in this class, while spying goes from
 * SpyCMD on the server back to a TargetRpc.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Mirror;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CanvasControllerNetwork : NetworkBehaviour
{
    public CustomNetworkManager CustomNetworkManager;
    [SerializeField] private CanvasController CanvasController;
    public DatabaseController DatabaseController;
    public MapPositions MapPositions;
    public GameObject Player;
    public ServerInfo ServerInfo;

    /// <summary>
    /// Overlay that blocks further market clicks while a purchase is pending; MarketBuy shows it
    /// and the local-funds failure path or either server reply hides it.
    /// </summary>
    public GameObject MarketCantClickGO;

    public TMP_InputField GetProfileIDINP;
    public GameObject GetProfileGO;
    public GameObject ProfilePage;
    public TextMeshProUGUI ProfileIdTMP;
    public TextMeshProUGUI ProfileNicknameTMP;
    public Image ProfileDesignIMG;
    public TextMeshProUGUI ProfileTpTMP;
    public TextMeshProUGUI ProfileEpTMP;
    public TextMeshProUGUI ProfileBpTMP;
    public TextMeshProUGUI ProfileKilledPlayerTMP;
    public TextMeshProUGUI ProfileKilledNpcTMP;
    public TextMeshProUGUI ProfilePlayerDamageTMP;
    public TextMeshProUGUI ProfileNpcDamageTMP;
    public TextMeshProUGUI ProfileTowerDamageTMP;
    public TextMeshProUGUI ProfileTotalDeadTMP;
    public TextMeshProUGUI ProfileRegistrationDateTMP;

    public GameObject EnterCodeWaitGO;
    public TMP_InputField EnterCodeINP;

    DateTime time;

    /// <summary>
    /// Item of the most recent MarketBuy call; SERVERMarketBuyRPC reads it later to get the display
    /// name, so a newer purchase started before the reply arrives changes what that reply shows.
    /// </summary>
    ItemInfo itemInfo;

    /// <summary>
    /// Quantity of the most recent MarketBuy, read by SERVERMarketBuyRPC; a value of zero or less
    /// is treated there as 1.
    /// </summary>
    private int count;

    /// <summary>
    /// Cached from CanvasController in Start; MarketBuy reads DiscountCount from it, so Start must
    /// have run before the first purchase.
    /// </summary>
    private MarketDiscountController MarketDiscountController;

    public TMP_InputField SpyIDINP;
    public TextMeshProUGUI SpyResultTMP;

    public GameObject ServerKillListGO;
    public GameObject ServerKillListParent;
    public GameObject ServerKillListDraft;

    void Start()
    {
        MarketDiscountController = CanvasController.MarketDiscountController;
    }

    public void CloseServerKillList()
    {
        ServerKillListGO.SetActive(false);
    }

    public void OpenServerKillList()
    {
        ServerKillListGO.SetActive(true);
    }

    /// <summary>
    /// Needs no authority, so any client can report a kill; the server only relays it to every
    /// client through UpdateKillListRPC.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void SendNewKill(string killer, string killed)
    {
        UpdateKillListRPC(killer, killed);
    }

    /// <summary>
    /// Clones the row template under the list parent on each client; the template's first two
    /// children must carry a TextMeshProUGUI for killer and victim, and the clone is activated
    /// because the template may be kept inactive.
    /// </summary>
    [ClientRpc]
    public void UpdateKillListRPC(string killer, string killed)
    {
        GameObject killList = Instantiate(ServerKillListDraft, ServerKillListParent.transform);

        killList.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = killer;
        killList.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = killed;

        killList.SetActive(true);
    }

    // =========================
    // MARKET
    // =========================

    public void MarketBuy(GameObject item)
    {
        if (item == null)
            return;

        // Read before anything else; it is zeroed below for every item whose name lacks "Cannon".
        int discountcount = MarketDiscountController.DiscountCount;

        // The ItemInfo is looked up on the clicked object first, then its parents, then its
        // children, so a button nested anywhere around the item entry works.
        itemInfo = item.GetComponent<ItemInfo>();

        if (itemInfo == null)
            itemInfo = item.GetComponentInParent<ItemInfo>();

        if (itemInfo == null)
            itemInfo = item.GetComponentInChildren<ItemInfo>();

        if (itemInfo == null)
            return;

        int paymentAmount = 0;

        // With a quantity field, its trimmed text must parse as a positive int ("3" gives 3; "",
        // "0" or "abc" return before the blocker is shown); without a field the quantity is 1.
        if (itemInfo.PaymentAmountINP != null)
        {
            if (!int.TryParse(itemInfo.PaymentAmountINP.text != null ? itemInfo.PaymentAmountINP.text.Trim() : string.Empty, out paymentAmount) || paymentAmount <= 0)
                return;
        }
        else
        {
            paymentAmount = 1;
        }

        // PriceChecker must return exactly 123456789 for the purchase to go on; this check is
        // skipped when CanvasController or its PPlayerC is missing.
        if (CanvasController != null && CanvasController.PPlayerC != null && CanvasController.PPlayerC.PriceChecker(itemInfo.Gold, itemInfo.Pearl) != 123456789)
            return;

        if (MarketCantClickGO != null)
            MarketCantClickGO.SetActive(true);

        // Only names containing "Cannon", such as "Cannon30I" or "Cannon15I", keep the discount.
        if (!itemInfo.Name.Contains("Cannon"))
            discountcount = 0;

        // The buying player's GameObject comes from the first non-null of CanvasController.Player,
        // the Player field and the local Mirror player.
        GameObject playerGO =
            CanvasController != null && CanvasController.Player != null ? CanvasController.Player :
            Player != null ? Player :
            NetworkClient.localPlayer != null ? NetworkClient.localPlayer.gameObject :
            null;

        Player playerComponent =
            playerGO != null ? playerGO.GetComponent<Player>() :
            CanvasController != null ? CanvasController.PPlayerC :
            null;

        // Gold and Pearl are a snapshot of the client's current balance; SERVERMarketBuy checks
        // affordability against these values rather than reading a balance of its own.
        ItemInfoServer itemInfoServer = new ItemInfoServer
        {
            Id = itemInfo.Id,
            Name = itemInfo.Name,
            Gold = DatabaseController != null ? (long)DatabaseController.Gold : 0L,
            Pearl = DatabaseController != null ? (long)DatabaseController.Pearl : 0L,
            PaymentAmount = paymentAmount,
            PlayerId = playerComponent != null ? playerComponent.Id.ToString() : "0",
            PlayerName = playerComponent != null ? playerComponent.Name : "Player",
            Discount = discountcount
        };

        // Stored for SERVERMarketBuyRPC, which cannot get the quantity from its parameters.
        this.count = paymentAmount;

        if (itemInfo.PaymentAmountINP != null)
            itemInfo.PaymentAmountINP.text = "";

        string itemInfoServerJson = JsonUtility.ToJson(itemInfoServer);

        int[] itemToCalculate =
            ItemPriceReturner(itemInfoServer.Name);

        int price = itemToCalculate[0];
        int price2 = itemToCalculate[1];

        // Example: 2 x Cannon30I (10 gold, 10000 pearl) with discount 15 gives 10*2*0.85 = 17 gold
        // and 10000*2*0.85 = 17000 pearl; ties round away from zero, and a name unknown to
        // ItemPriceReturner costs 0.
        long total = (long)System.Math.Round((double)price * paymentAmount * (1f - discountcount / 100f), MidpointRounding.AwayFromZero);
        long total2 = (long)System.Math.Round((double)price2 * paymentAmount * (1f - discountcount / 100f), MidpointRounding.AwayFromZero);

        // Local affordability check that only hides the blocker and stops; without a
        // DatabaseController the request goes on and the server decides.
        if (DatabaseController != null)
        {
            if ((long)DatabaseController.Gold < total ||
                (long)DatabaseController.Pearl < total2)
            {
                if (MarketCantClickGO != null)
                    MarketCantClickGO.SetActive(false);

                return;
            }
        }

        // Readable summary sent on the "send_market" socket event before the server has confirmed
        // the purchase; its reply callback does nothing.
        string message =
            "Player ID: " + itemInfoServer.PlayerId + "\n" +
            "Player Name: " + itemInfoServer.PlayerName + "\n" +
            "Item Name: " + itemInfoServer.Name + "\n" +
            "Amount: " + paymentAmount + "\n" +
            "Total Payment Gold: " + total + "\n" +
            "Total Payment Pearl: " + total2 + "\n" +
            "Player Gold: " + itemInfoServer.Gold +
            "\nPlayer Pearl: " + itemInfoServer.Pearl +
            "\nDiscount: " + discountcount + "%\n";

        if (CanvasController != null && CanvasController.ClientSocketController != null)
        {
            CanvasController.ClientSocketController.Send(
                "send_market",
                JsonConvert.SerializeObject(new Tuple<string>(message)),
                (result) => { }
            );
        }

        // The JSON is sent as a string and rebuilt on the server with JsonUtility, so
        // ItemInfoServer fields must stay JsonUtility-serializable.
        CMDMarketBuy(playerGO, itemInfoServerJson, "PKey");
    }

    /// <summary>
    /// Runs on the server; calls that do not carry the "PKey" key are dropped without any reply,
    /// leaving the client's blocker visible.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CMDMarketBuy(GameObject player, string itemInfoServerJson, string key)
    {
        if (key != "PKey")
            return;

        SERVERMarketBuy(player, itemInfoServerJson);
    }

    /// <summary>
    /// Recomputes both totals with the server's own price table from the quantity, discount and
    /// balance carried in the JSON, then answers only the connection that owns the given player
    /// object.
    /// </summary>
    [Server]
    private void SERVERMarketBuy(GameObject player, string itemInfoServerJson)
    {
        ItemInfoServer itemInfoServer =
            JsonUtility.FromJson<ItemInfoServer>(itemInfoServerJson);

        int paymentAmount = itemInfoServer.PaymentAmount;

        long playerGold = itemInfoServer.Gold;
        long playerPearl = itemInfoServer.Pearl;

        int discount = itemInfoServer.Discount;

        int[] itemToCalculate =
            ItemPriceReturner(itemInfoServer.Name);

        int itemGold = itemToCalculate[0];
        int itemPearl = itemToCalculate[1];

        long totalGold = (long)System.Math.Round(
            (double)itemGold * paymentAmount * (1f - discount / 100f),
            MidpointRounding.AwayFromZero
        );

        long totalPearl = (long)System.Math.Round(
            (double)itemPearl * paymentAmount * (1f - discount / 100f),
            MidpointRounding.AwayFromZero
        );

        // Negative totals come from a negative quantity or a discount above 100 (discount 150
        // gives a factor of -0.5); they are rejected here.
        if (totalGold < 0 || totalPearl < 0)
        {
            SERVERMarketBuyFailedRPC(
                player.GetComponent<NetworkIdentity>().connectionToClient
            );

            return;
        }

        // On success the reduced balances are sent back; for example, 100 gold buying 17 leaves
        // 83.
        if (playerGold >= totalGold && playerPearl >= totalPearl)
        {
            playerGold -= totalGold;
            playerPearl -= totalPearl;

            SERVERMarketBuyRPC(
                player.GetComponent<NetworkIdentity>().connectionToClient,
                playerGold,
                playerPearl,
                itemInfoServer.Name
            );
        }
        else
        {
            SERVERMarketBuyFailedRPC(
                player.GetComponent<NetworkIdentity>().connectionToClient
            );
        }
    }

    /// <summary>
    /// Runs on the buying client; the CanvasController is taken from the local player when
    /// possible, otherwise from this component's field.
    /// </summary>
    [TargetRpc]
    private void SERVERMarketBuyRPC(
        NetworkConnectionToClient conn,
        long ng,
        long nc,
        string itemName)
    {
        Player playerComp =
            NetworkClient.localPlayer != null ? NetworkClient.localPlayer.GetComponent<Player>() : null;
        CanvasController canvasController =
            playerComp != null ? playerComp.CanvasController :
            CanvasController != null ? CanvasController : null;

        if (canvasController == null)
            return;

        List<string> item = new List<string>();
        item.Add(itemName);

        List<int> count = new List<int>();
        // One-entry lists pair the bought item with the quantity stored by MarketBuy.
        count.Add(this.count > 0 ? this.count : 1);

        if (canvasController.DatabaseController != null)
        {
            // The item is added first, then both balances are overwritten with the server's
            // figures and each is pushed through UpdateValue under "PrivateUpdate".
            canvasController.DatabaseController.SwitchCaseUpdate(item, count, false, 0, false, false);

            canvasController.DatabaseController.Gold = (SecureLong)ng;
            canvasController.DatabaseController.Pearl = (SecureLong)nc;

            canvasController.DatabaseController.UpdateValue(
                ref canvasController.DatabaseController.Gold,
                "Gold",
                "PrivateUpdate"
            );

            canvasController.DatabaseController.UpdateValue(
                ref canvasController.DatabaseController.Pearl,
                "Pearl",
                "PrivateUpdate"
            );
        }

        // These two items have their own menus, which are rebuilt so the new stock shows.
        if (itemName == "PirateTicket")
        {
            canvasController.SetupItemMenuPirateTicket();
        }

        if (itemName == "TradeItem")
        {
            canvasController.SetupItemMenuTradeItem();
        }

        if (canvasController.CanvasControllerNetwork != null && canvasController.CanvasControllerNetwork.MarketCantClickGO != null)
            canvasController.CanvasControllerNetwork.MarketCantClickGO.SetActive(false);

        // The display name falls back from the stored ItemInfo's UIName to the raw item name to
        // "Item".
        string uiName = itemInfo != null ? itemInfo.UIName : (!string.IsNullOrEmpty(itemName) ? itemName : "Item");
        canvasController.KillInfoTextWriter(canvasController.Localize("BoughtSuccessfuly", this.count > 0 ? this.count : 1, uiName));
    }

    /// <summary>
    /// Failure only hides the market blocker; balances and inventory stay as they were.
    /// </summary>
    [TargetRpc]
    private void SERVERMarketBuyFailedRPC(NetworkConnectionToClient conn)
    {
        Player playerComp = NetworkClient.localPlayer != null ? NetworkClient.localPlayer.GetComponent<Player>() : null;
        CanvasController canvasController =
            playerComp != null ? playerComp.CanvasController :
            CanvasController != null ? CanvasController : null;

        if (canvasController != null && canvasController.CanvasControllerNetwork != null && canvasController.CanvasControllerNetwork.MarketCantClickGO != null)
            canvasController.CanvasControllerNetwork.MarketCantClickGO.SetActive(false);
    }

    /// <summary>
    /// Price table returning {gold, pearl} for an item name; any name not listed costs {0, 0}.
    /// </summary>
    private int[] ItemPriceReturner(string itemName)
    {
        int price = 0;
        int price2 = 0;

        switch (itemName)
        {
            case "Deck":
                price = 0;
                price2 = 0;
                break;

            case "Cannon30I":
                price = 10;
                price2 = 10000;
                break;

            case "Hollowball":
                price = 5;
                price2 = 0;
                break;

            case "Eliteball":
                price = 0;
                price2 = 2;
                break;

            case "Fireworkball":
                price = 0;
                price2 = 3;
                break;

            case "Snowball":
                price = 0;
                price2 = 4;
                break;

            case "Healball":
                price = 0;
                price2 = 2;
                break;

            case "Gunpowder":
                price = 100;
                price2 = 0;
                break;

            case "Armor":
                price = 100;
                price2 = 0;
                break;

            case "Rocket":
                price = 0;
                price2 = 50;
                break;

            case "Woodharpoon":
                price = 20;
                price2 = 0;
                break;

            case "Eliteharpoon":
                price = 0;
                price2 = 20;
                break;

            case "Cannon15I":
                price = 200000;
                price2 = 0;
                break;

            case "SpeedStone":
                price = 0;
                price2 = 20;
                break;

            case "PirateTicket":
                // The ticket price comes from PirateModeConfig when an instance exists, otherwise
                // it is 0 gold and 1000 pearl.
                price = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.TicketPriceGold : 0;
                price2 = PirateModeConfig.Instance != null ? PirateModeConfig.Instance.TicketPricePearl : 1000;
                break;

            case "TradeItem":
                price = 0;
                price2 = 10000;
                break;
        }

        return new int[] { price, price2 };
    }

    /// <summary>
    /// Spawns the player at a random point of the current map's rectangle snapped to the
    /// pathfinding graph; nothing happens unless the key is "PKey".
    /// </summary>
    public void Respawn(string key)
    {
        if (key != "PKey")
            return;

        Vector3 position = Vector3.zero;

        Vector3 topLeft = MapPositions.mapPositions[(string)DatabaseController.Map] +
                          new Vector3(MapPositions.Left, MapPositions.Top, 0);

        Vector3 bottomRight = MapPositions.mapPositions[(string)DatabaseController.Map] +
                              new Vector3(MapPositions.Right, MapPositions.Bottom, 0);

        // Min/Max put the corners in order whatever the signs of the Left/Right/Top/Bottom
        // offsets, since Random.Range expects min before max.
        float minX = Mathf.Min(topLeft.x, bottomRight.x);
        float maxX = Mathf.Max(topLeft.x, bottomRight.x);

        float minY = Mathf.Min(topLeft.y, bottomRight.y);
        float maxY = Mathf.Max(topLeft.y, bottomRight.y);

        position = new Vector3(
            UnityEngine.Random.Range(minX, maxX),
            UnityEngine.Random.Range(minY, maxY),
            0
        );

        // Moves the random point onto the nearest A* graph node so the player never appears off
        // the navigable area; node.position is the graph's integer coordinate, cast back to a
        // world Vector3.
        position =
            (Vector3)AstarPath.active.GetNearest(position)
                .node.position;

        NetworkClient.AddPlayer(
            (string)DatabaseController.Map,
            position
        );

        // Both death overlays are hidden once the spawn request has been made.
        CanvasController.WaterDead.SetActive(false);
        CanvasController.DeadParent.SetActive(false);
    }

    // ================= PROFILE =================

    public void OpenGetProfile()
    {
        GetProfileGO.SetActive(true);
        // Cleared on each opening so a previous lookup id is not reused.
        GetProfileIDINP.text = "";
    }

    public void CloseGetProfile()
    {
        GetProfileGO.SetActive(false);
    }

    public void OpenProfilePage()
    {
        ProfilePage.SetActive(true);
    }

    public void CloseProfilePage()
    {
        ProfilePage.SetActive(false);
    }

    /// <summary>
    /// Sends the typed id on the "get_profile" event with GetProfileCallback2 as handler; int.Parse
    /// throws on empty or non-numeric text, so no request is sent then.
    /// </summary>
    public void GetProfile(string key)
    {
        if (key != "PKey")
            return;

        CanvasController.ClientSocketController.Send(
            "get_profile",
            JsonConvert.SerializeObject(new Tuple<int>(
                int.Parse(GetProfileIDINP.text)
            )),
            GetProfileCallback2
        );
    }

    /// <summary>
    /// Server-side path that forwards a profile JSON to the client owning the given player through
    /// GetProfileRPC.
    /// </summary>
    private void GetProfileCallback(GameObject player, string json)
    {
        if (player != null)
        {
            GetProfileRPC(
                player.GetComponent<NetworkIdentity>().connectionToClient,
                json
            );
        }
    }

    /// <summary>
    /// Client handler for forwarded profiles: any JSON containing "404" is treated as not found,
    /// otherwise it opens the profile page, closes the ship panel and fills every field, taking the
    /// design sprite at index 1 of DesignSpritesDict.
    /// </summary>
    [TargetRpc]
    public void GetProfileRPC(NetworkConnectionToClient conn, string json)
    {
        CanvasController CanvasController =
            NetworkClient.localPlayer
                .GetComponent<Player>()
                .CanvasController;

        if (json.Contains("404"))
        {
            CanvasController.KillInfoTextWriter(
                "Profile not found!"
            );

            return;
        }

        CanvasController.CanvasControllerNetwork.CloseGetProfile();

        CanvasController.CanvasControllerNetwork.OpenProfilePage();

        CanvasController.IsShipOpen = false;
        CanvasController.IsProfileOpen = true;
        CanvasController.ShipGO.SetActive(false);

        Profile profile =
            JsonConvert.DeserializeObject<Profile>(json);

        CanvasController.CanvasControllerNetwork.ProfileIdTMP.text =
            profile.Id.ToString();

        CanvasController.CanvasControllerNetwork.ProfileNicknameTMP.text =
            profile.Nickname;

        CanvasController.CanvasControllerNetwork.ProfileDesignIMG.sprite =
            CanvasController.DesignController.DesignSpritesDict[
                profile.Design][1];

        CanvasController.CanvasControllerNetwork.ProfileTpTMP.text =
            profile.Tp.ToString();

        CanvasController.CanvasControllerNetwork.ProfileEpTMP.text =
            profile.Ep.ToString();

        CanvasController.CanvasControllerNetwork.ProfileBpTMP.text =
            profile.Bp.ToString();

        CanvasController.CanvasControllerNetwork.ProfileKilledPlayerTMP.text =
            profile.KilledPlayer.ToString();

        CanvasController.CanvasControllerNetwork.ProfileKilledNpcTMP.text =
            profile.KilledNpc.ToString();

        CanvasController.CanvasControllerNetwork.ProfilePlayerDamageTMP.text =
            profile.PlayerDamage.ToString();

        CanvasController.CanvasControllerNetwork.ProfileNpcDamageTMP.text =
            profile.NpcDamage.ToString();

        CanvasController.CanvasControllerNetwork.ProfileTowerDamageTMP.text =
            profile.TowerDamage.ToString();

        CanvasController.CanvasControllerNetwork.ProfileTotalDeadTMP.text =
            profile.TotalDead.ToString();

        CanvasController.CanvasControllerNetwork.ProfileRegistrationDateTMP.text =
            profile.RegistrationDate.ToString();
    }

    /// <summary>
    /// Socket reply for GetProfile: an envelope whose success flag decides between a "not found"
    /// message and showing the profile built from its data field.
    /// </summary>
    private void GetProfileCallback2(string json)
    {
        WebSocketResponse response =
            JsonConvert.DeserializeObject<WebSocketResponse>(json);

        if (!response.success)
        {
            CanvasController.KillInfoTextWriter(
                "Profile not found!");

            return;
        }

        CloseGetProfile();
        OpenProfilePage();

        // Closing the ship panel and setting both flags keeps only the profile page open.
        CanvasController.IsShipOpen = false;
        CanvasController.IsProfileOpen = true;
        CanvasController.ShipGO.SetActive(false);

        // data is turned back into JSON text with ToString and then deserialized into Profile.
        Profile profile =
            JsonConvert.DeserializeObject<Profile>(
                response.data.ToString());

        ProfileIdTMP.text =
            profile.Id.ToString();

        ProfileNicknameTMP.text =
            profile.Nickname;

        ProfileTpTMP.text =
            profile.Tp.ToString();

        ProfileEpTMP.text =
            profile.Ep.ToString();

        ProfileBpTMP.text =
            profile.Bp.ToString();

        ProfileKilledPlayerTMP.text =
            profile.KilledPlayer.ToString();

        ProfileKilledNpcTMP.text =
            profile.KilledNpc.ToString();

        ProfilePlayerDamageTMP.text =
            profile.PlayerDamage.ToString();

        ProfileNpcDamageTMP.text =
            profile.NpcDamage.ToString();

        ProfileTowerDamageTMP.text =
            profile.TowerDamage.ToString();

        ProfileTotalDeadTMP.text =
            profile.TotalDead.ToString();

        ProfileRegistrationDateTMP.text =
            profile.RegistrationDate.ToString();

        // Here the picture comes from DesignPicturesDict at index 0, unlike GetProfileRPC.
        ProfileDesignIMG.sprite =
            CanvasController.DesignController
                .DesignPicturesDict[
                    profile.Design][0];
    }

    // ================= REPORT =================

    public void ReportPlayer(
        string nickname,
        string text)
    {
        CanvasController.KillInfoTextWriter(
            nickname +
            " reported successfuly!");

        string summary =
            $"Reporter:{CanvasController.DatabaseController.Name}" +
            $"\nReported Player:{nickname}" +
            $"\nMessage:{text}";

        CanvasController.ClientSocketController.Send(
            "report_player",
            JsonConvert.SerializeObject(
                new Tuple<string>(summary)),
            null
        );
    }

    // ================= CODE =================

    public void EnterCode()
    {
        // Does nothing without a local player or with a blank (after trimming) code; otherwise
        // clears the field and shows the waiting overlay that EnterCodeRPC hides.
        if (NetworkClient.localPlayer
            .gameObject == null)
            return;

        string code =
            EnterCodeINP.text.Trim();

        if (string.IsNullOrEmpty(code))
            return;

        EnterCodeINP.text = "";
        EnterCodeWaitGO.SetActive(true);

        EnterCodeCMD(
            NetworkClient.localPlayer
                .gameObject,
            CanvasController.PPlayerC.Id.ToString(),
            code
        );
    }

    /// <summary>
    /// Runs locally and sends the player id and code as a two-item tuple on "enter_code", with
    /// EnterCodeRPC as the reply handler.
    /// </summary>
    private void EnterCodeCMD(
        GameObject player,
        string player_id,
        string code)
    {
        if (string.IsNullOrEmpty(code))
            return;

        CanvasController.ClientSocketController.Send(
            "enter_code",
            JsonConvert.SerializeObject(
                new Tuple<string, string>(
                    player_id,
                    code)
            ),
            EnterCodeRPC
        );
    }

    /// <summary>
    /// Reply handler for code redemption: any exception while reading data as a CodeResponse shows
    /// the envelope's error text and hides the overlay.
    /// </summary>
    private void EnterCodeRPC(string json)
    {
        WebSocketResponse response =
            JsonConvert.DeserializeObject<WebSocketResponse>(json);

        string result;

        try
        {
            result =
                JsonConvert.DeserializeObject<CodeResponse>(
                    response.data.ToString()
                ).result;
        }
        catch
        {
            CanvasController.KillInfoTextWriter(
                response.error.ToString()
            );

            EnterCodeWaitGO.SetActive(false);
            return;
        }

        // The result is a comma-separated list of name:amount pairs; "Gunpowder:5,Armor:1," gives
        // names [Gunpowder, Armor] and amounts [5, 1], and the empty entry after the trailing
        // comma is skipped.
        string[] items =
            result.Split(',');

        List<string> itemNames =
            new List<string>();

        List<int> amounts =
            new List<int>();

        foreach (string item in items)
        {
            if (!string.IsNullOrEmpty(item))
            {
                string key =
                    item.Split(':')[0];

                string value =
                    item.Split(':')[1];

                itemNames.Add(key);
                amounts.Add(int.Parse(value));
            }
        }

        // Rewards are granted through the same SwitchCaseUpdate as purchases, but with the third
        // argument true where the market passes false.
        CanvasController.DatabaseController
            .SwitchCaseUpdate(
                itemNames,
                amounts,
                true,
                0,
                false,
                false
            );

        EnterCodeWaitGO.SetActive(false);
    }

    /// <summary>
    /// Charges 50 Pearl, saved at once through UpdateValue, before asking the server for the
    /// target's position; with less than 50 Pearl nothing happens and nothing is sent.
    /// </summary>
    public void SpyVoid(string key)
    {
        if (key != "PKey")
            return;

        string id = SpyIDINP.text.Trim();

        if ((long)DatabaseController.Pearl < 50)
            return;

        DatabaseController.Pearl -= 50;

        DatabaseController.UpdateValue(
            ref DatabaseController.Pearl,
            "Pearl",
            "PrivateUpdate"
        );

        SpyCMD(
            NetworkClient.localPlayer.gameObject,
            id
        );
    }

    /// <summary>
    /// On the server the target is found by the GameObject name "P" plus the id; its map and
    /// position go back to the requester alone, or a "not online" reply when no such object exists.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void SpyCMD(GameObject player, string id)
    {
        GameObject target =
            GameObject.Find("P" + id);

        if (target != null)
        {
            Vector3 position =
                target.transform.position;

            string map =
                target.GetComponent<Player>().Map;

            SpyRPC(
                player.GetComponent<NetworkIdentity>().connectionToClient,
                map,
                position
            );
        }
        else
        {
            SpyRpcNotOnline(
                player.GetComponent<NetworkIdentity>().connectionToClient,
                id
            );
        }
    }

    /// <summary>
    /// Turns a world position into a grid label relative to the map's origin. With origin (0,0) and
    /// position (1, -0.5): column = ToInt32(1.65*38.5 = 63.525) = 64; row = ToInt32(1.0*50.5 =
    /// 50.5) = 50, since Convert rounds halves to even; NumberToLetter(50) = "CE", so the text is
    /// "map - 64 / CE".
    /// </summary>
    [TargetRpc]
    private void SpyRPC(
        NetworkConnectionToClient conn,
        string map,
        Vector3 position)
    {
        float x =
            CanvasController.MapPositions.mapPositions[map].x;

        float y =
            CanvasController.MapPositions.mapPositions[map].y;

        int P1 =
            Convert.ToInt32(
                (position.x - x + 0.65f) * 38.5f
            );

        string P2 =
            NumberToLetter(
                Convert.ToInt32(
                    (0.5f - position.y + y) * 50.5f
                )
            );

        SpyResultTMP.text =
            $"{map} - {P1} / {P2}";
    }

    [TargetRpc]
    private void SpyRpcNotOnline(
        NetworkConnectionToClient conn,
        string id)
    {
        SpyResultTMP.text =
            CanvasController.Localize("NotOnline", id);
    }

    /// <summary>
    /// Row letters: 23 symbols, so each band of 23 rows cycles through them once.
    /// </summary>
    char[] letters =
        "ABCDEFGHIJKLMNOPRSTUVYZ"
            .ToCharArray();

    /// <summary>
    /// Two-character row label: the band letter A, B, C or D for rows 0-22, 23-45, 46-68 and 69
    /// upward, then letters[number % 23]; for example 70 gives "DB". A negative number gives a
    /// negative index here.
    /// </summary>
    private string NumberToLetter(int number)
    {
        string value;

        int num =
            number % 23;

        char letter =
            letters[num];

        if (number < 23)
        {
            value = $"A{letter}";
        }
        else if (number >= 23 &&
                 number < 46)
        {
            value = $"B{letter}";
        }
        else if (number >= 46 &&
                 number < 69)
        {
            value = $"C{letter}";
        }
        else
        {
            value = $"D{letter}";
        }

        return value;
    }
}
