/*
 * Runs an hourly auction of lots, with the server as judge and each client tracking its own spent
 * money. A client takes gold or pearls locally in BidToTender and sends the bid through
 * BidToTenderCMD to BidToTenderSERVER. The server keeps the highest price and bidder per lot,
 * syncs leader names, and answers through TenderBidResult, TenderBidLost and UpdateTenderRCP. That
 * money comes back by RefundBid when a bid fails or is outbid. Every hour GiveItemsAndResetTender
 * hands lots to winners, or holds them in UndeliveredItems for offline winners, and clears the
 * round.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using System;
using TMPro;
using UnityEngine.UI;

public class TenderController : NetworkBehaviour
{
    public CanvasController CanvasController;
    public ServerInfo ServerInfo;

    /// <summary>
    /// Server side: the highest accepted price per lot name.
    /// </summary>
    Dictionary<string, int> TenderPrices = new Dictionary<string, int>();
    /// <summary>
    /// Server side: the player id of the current leader per lot name, used for delivery and for
    /// finding who was outbid.
    /// </summary>
    Dictionary<string, string> TenderCurrentBidsID = new Dictionary<string, string>();
    /// <summary>
    /// Client side: per lot, the price this client has paid and not yet had back; it is used for
    /// refunds when replaced or outbid.
    /// </summary>
    Dictionary<string, int> OwnBids = new Dictionary<string, int>();
    // Lots won by a player who was offline when the tender ended, by player id; given when the player logs in again.
    Dictionary<string, List<KeyValuePair<string, int>>> UndeliveredItems = new Dictionary<string, List<KeyValuePair<string, int>>>();
    /// <summary>
    /// Client side: the bid awaiting the server's answer; TenderBidResult reads it and then clears
    /// the name.
    /// </summary>
    string LastBidName;
    int LastBidPrice;

    /// <summary>
    /// End of the current round as a UTC time string, synced to clients.
    /// </summary>
    [SyncVar]
    public string LastTenderTimer;
    /// <summary>
    /// Lot name to leader's name, synced so clients can show the leader.
    /// </summary>
    public readonly SyncDictionary<string, string> TenderCurrentBids = new SyncDictionary<string, string>();
    public List<TenderObjectsS> TenderCurrentBidTMPSList = new List<TenderObjectsS>();
    public Dictionary<string, TextMeshProUGUI> TenderCurrentBidTMPSDict = new Dictionary<string, TextMeshProUGUI>();
    
    public GameObject TenderBidResultGO;
    public TextMeshProUGUI TenderBidResultTMP;

    /// <summary>
    /// Builds the label lookup from the inspector list; a duplicate key makes Add throw.
    /// </summary>
    private void Awake()
    {        
        foreach (var item in TenderCurrentBidTMPSList)
        {
            TenderCurrentBidTMPSDict.Add(item.key, item.value);
        }
    }
    private void Start()
    {
        // Only the server runs the round timer.
        if (isServer)
            StartTender();
    }

    [Server]
    private void StartTender()
    {
        var newTime = DateTime.UtcNow;
        newTime = newTime.AddMinutes(60);
        LastTenderTimer = newTime.ToString();
        // First payout comes after 3600 seconds and then every 3600, matching the 60 minutes put
        // in LastTenderTimer.
        InvokeRepeating("GiveItemsAndResetTender", 3600F, 3600F);
    }

    [Server]
    public void GiveItemsAndResetTender()
    {
        foreach (KeyValuePair<string, string> kvp in TenderCurrentBidsID)
        {
            string tenderObjectName = kvp.Key;
            string playerID = kvp.Value;
            // Quantity is read from the TenderObject on the parent of the lot's label, so every
            // bid lot name must be a key of TenderCurrentBidTMPSDict.
            int quantity = TenderCurrentBidTMPSDict[tenderObjectName].transform.parent.GetComponent<TenderObject>().Quantity;
            bool isOnServer = false;
            // A winner counts as online when an object named "P" plus the id exists, e.g. id 42
            // gives "P42".
            GameObject player = GameObject.Find("P" + playerID);
            if (player != null)
            {
                isOnServer = true;
                player.GetComponent<Player>().RpcGiveItem(player.gameObject.GetComponent<NetworkIdentity>().connectionToClient, tenderObjectName, quantity);
                player = null;
            }
            if (!isOnServer)
            {
                if (!UndeliveredItems.ContainsKey(playerID))
                    UndeliveredItems[playerID] = new List<KeyValuePair<string, int>>();
                UndeliveredItems[playerID].Add(new KeyValuePair<string, int>(tenderObjectName, quantity));
            }
        }
        // Clearing comes after delivery so the next round starts empty; clients reset labels and
        // OwnBids through ResetTenderRCP.
        TenderPrices.Clear();
        TenderCurrentBids.Clear();
        TenderCurrentBidsID.Clear();

        var newTime = DateTime.UtcNow;
        newTime = newTime.AddMinutes(60);
        LastTenderTimer = newTime.ToString();
        ResetTenderRCP();
    }

    [Server]
    public void GiveUndeliveredItems(GameObject player, string playerID)
    {
        // The entry is removed before sending, so a second login does not deliver the same items
        // again.
        if (!UndeliveredItems.TryGetValue(playerID, out var items))
            return;
        UndeliveredItems.Remove(playerID);
        foreach (var item in items)
            player.GetComponent<Player>().RpcGiveItem(player.GetComponent<NetworkIdentity>().connectionToClient, item.Key, item.Value);
    }

    public void BidToTender(TenderObject tenderObject)
    {
        if (CanvasController.Player == null)
            return;
        // int.Parse throws on text that is not a number; zero or negative bids are ignored.
        if (int.Parse(tenderObject.Inputfield.text) <= 0 )
            return;
        string PlayerName = CanvasController.PPlayerC.Name;
        string PlayerId = CanvasController.PPlayerC.Id.ToString();
        string TenderObjectName = tenderObject.Name;
        int BidPrice = int.Parse(tenderObject.Inputfield.text);

        bool IsEnoughMoney;
        // PriceType 1 checks the first PriceChecker argument, which matches the gold taken below,
        // and any other type checks the second; the bid passes only when the result equals the
        // compared value.
        if (tenderObject.PriceType == 1)
            IsEnoughMoney = (CanvasController.PPlayerC.PriceChecker(BidPrice, 0) == 123456789);
        else
            IsEnoughMoney = (CanvasController.PPlayerC.PriceChecker(0, BidPrice) == 123456789);

        if (!IsEnoughMoney)
        {
            TenderBidResultTMP.text = "Not enough money.";
            TenderBidResultTMP.color = Color.yellow;
            TenderBidResultGO.SetActive(true);
            return;
        }

        // Money is taken before the server decides; RefundBid returns it if the bid fails or is
        // later outbid.
        if (tenderObject.PriceType == 1)
        {
            CanvasController.DatabaseController.Gold -= BidPrice;
            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Gold, "Gold", "PrivateUpdate");
        }
        else
        {
            CanvasController.DatabaseController.Pearl -= BidPrice;
            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Pearl, "Pearl", "PrivateUpdate");
        }        
        // Remembered so TenderBidResult knows which lot and amount to record or refund.
        LastBidName = TenderObjectName;
        LastBidPrice = BidPrice;
        BidToTenderCMD(CanvasController.Player, PlayerName, PlayerId, TenderObjectName, BidPrice);
        tenderObject.Inputfield.text = "";
    }

    [Command(requiresAuthority = false)]
    void BidToTenderCMD(GameObject player, string playerName, string playerId, string tenderObjectName, int price, NetworkConnectionToClient sender = null)
    {
        // A client bids as its own player only; Mirror gives the sender of a command that came from a client.
        if (sender != null && (player == null || player.GetComponent<NetworkIdentity>().connectionToClient != sender
            || player.GetComponent<Player>().Id.ToString() != playerId || player.GetComponent<Player>().Name != playerName))
            return;
        BidToTenderSERVER(player, playerName, playerId, tenderObjectName, price);
    }

    [Server]
    void BidToTenderSERVER(GameObject player, string playerName, string playerId, string tenderObjectName, int price)
    {
        // An existing lot needs a strictly higher price: with 100 standing, a bid of 100 gets "F"
        // and 101 gets "S".
        if (TenderPrices.ContainsKey(tenderObjectName))
        {
            if (TenderPrices[tenderObjectName] < price)
            {
                // When the leader raises their own bid no loss notice is sent; that client's
                // TenderBidResult refunds the older price from OwnBids instead.
                if(playerId != TenderCurrentBidsID[tenderObjectName])
                {                    
                    // The previous leader is looked for by id among objects tagged "Enemy"; if
                    // none matches, no TenderBidLost is sent.
                    foreach (GameObject player1 in GameObject.FindGameObjectsWithTag("Enemy"))
                    {
                        if (player1.GetComponent<Player>().Id.ToString() == TenderCurrentBidsID[tenderObjectName])
                        {
                            TenderBidLost(player1.GetComponent<NetworkIdentity>().connectionToClient, tenderObjectName);
                            break;
                        }
                    }                    
                }
                    
                TenderCurrentBids[tenderObjectName] = playerName;
                TenderPrices[tenderObjectName] = price;
                TenderCurrentBidsID[tenderObjectName] = playerId;                
                UpdateTenderRCP(tenderObjectName, playerName);
                if(player != null)
                {
                    TenderBidResult(player.GetComponent<NetworkIdentity>().connectionToClient, "S");
                }
            }
            else
            {
                if(player != null)
                {
                    TenderBidResult(player.GetComponent<NetworkIdentity>().connectionToClient, "F");
                }
            }
        }
        else
        {
            // The first bid on a lot wins at any positive price.
            TenderCurrentBids.Add(tenderObjectName, playerName);
            TenderPrices.Add(tenderObjectName, price);
            TenderCurrentBidsID.Add(tenderObjectName, playerId);
            UpdateTenderRCP(tenderObjectName, playerName);
            if (player != null)
            {
                TenderBidResult(player.GetComponent<NetworkIdentity>().connectionToClient, "S");
            }
        }
    }
    [ClientRpc]
    public void UpdateTenderRCP(string tenderObjectName, string playerName)
    {
        // Runs on every client; a lot name missing from the lookup throws.
        TenderCurrentBidTMPSDict[tenderObjectName].text = playerName;
    }

    [ClientRpc]
    public void ResetTenderRCP()
    {
        foreach(KeyValuePair<string, TextMeshProUGUI> item in TenderCurrentBidTMPSDict)
        {
            item.Value.text = "-";
        }
        // OwnBids is cleared without refunds, so money for lots just won stays spent.
        OwnBids.Clear();
    }

    [TargetRpc]
    public void TenderBidResult(NetworkConnectionToClient conn, string result)
    {
        switch (result)
        {
            case "S":
                {
                    // The name is null when no local bid is pending, and then no money is touched.
                    if (LastBidName != null)
                    {
                        // Replacing this client's own bid on a lot refunds the older one: with 100
                        // held and a new bid of 150, 100 comes back and 150 is recorded.
                        if (OwnBids.TryGetValue(LastBidName, out int oldPrice))
                            RefundBid(LastBidName, oldPrice);
                        OwnBids[LastBidName] = LastBidPrice;
                    }
                    TenderBidResultTMP.text = CanvasController.Localize("YouWon");
                    TenderBidResultTMP.color = Color.green;
                    break;
                }
            case "F":
                {
                    if (LastBidName != null)
                        RefundBid(LastBidName, LastBidPrice);
                    TenderBidResultTMP.text = CanvasController.Localize("YouLost");
                    TenderBidResultTMP.color = Color.red;
                    break;
                }
        }
        // Cleared so a later answer without a new bid leaves money alone.
        LastBidName = null;
        TenderBidResultGO.SetActive(true);
    }

    // The bid's gold or pearls go back to the player whose bid lost.
    void RefundBid(string tenderObjectName, int price)
    {
        // The currency comes from the lot's TenderObject, the same PriceType test that BidToTender
        // used when taking the money.
        if (TenderCurrentBidTMPSDict[tenderObjectName].transform.parent.GetComponent<TenderObject>().PriceType == 1)
        {
            CanvasController.DatabaseController.Gold += price;
            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Gold, "Gold", "PrivateUpdate");
        }
        else
        {
            CanvasController.DatabaseController.Pearl += price;
            CanvasController.DatabaseController.UpdateValue(ref CanvasController.DatabaseController.Pearl, "Pearl", "PrivateUpdate");
        }
    }

    [TargetRpc]
    public void TenderBidLost(NetworkConnectionToClient conn, string tenderObjectName)
    {
        CanvasController _canvasController = NetworkClient.localPlayer.GetComponent<Player>().CanvasController;
        // Remove gives false when nothing is recorded for the lot, and then nothing is refunded.
        if (OwnBids.Remove(tenderObjectName, out int price))
            RefundBid(tenderObjectName, price);
        _canvasController.KillInfoTextWriter(_canvasController.Localize("YouLostBid") + _canvasController.Localize(tenderObjectName));
    }

    public void CloseTenderBidResultGO()
    {
        TenderBidResultGO.SetActive(false);
    }
}

/// <summary>
/// A serializable pair so the inspector can map lot names to labels; Awake turns the list into a
/// dictionary.
/// </summary>
[System.Serializable]
public class TenderObjectsS
{
    public string key;
    public TextMeshProUGUI value;
}
