using System;
using System.Linq;
using LeagueOfSea.Trade;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // Trade between two players. Alice is the player's client; bob joins on the same server (Game.JoinSecondPlayer)
    // and has no client here, so his client's steps are the calls its TradeManager makes on his Player: his inventory
    // (CmdSyncTradeInventory), then the step. What the server sends to bob's client runs on the one TradeManager and UI.
    public class TradeTests
    {
        static void GiftTicket()
        {
            Game.EnterCode("TRADE");
            Game.Until(() => Game.Get<CanvasController>().TradeItemCountTMP.text == "1", what: "the ticket");
        }

        // The item menu's trade ticket, which sends the invitation to the targeted ship.
        static void UseTicket() =>
            Game.Get<CanvasController>().ItemMenuGO.transform.Find("Layout/TradeItem/TradeItem").GetComponent<Button>().onClick.Invoke();

        static Transform Panel(string name) =>
            UnityEngine.Object.FindObjectsByType<RectTransform>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(t => t.name == name);

        static string Text(Transform t, string path) => t.Find(path).GetComponent<TextMeshProUGUI>().text;

        static string Notices() =>
            string.Join("\n", Game.Get<CanvasController>().KillInfoParent.GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.text));

        static void BobSends(Player bob, Action step)
        {
            bob.CmdSyncTradeInventory(JsonUtility.ToJson(new TradeInventorySnapshot { Pearl = 50, Items = { new TradeInventoryEntry { Key = "Eliteball", Balance = 5 } } }));
            step();
        }

        // Alice invites bob with her ticket and bob accepts: the trade window is open.
        static Transform OpenTrade(Player alice, Player bob)
        {
            UseTicket();
            BobSends(bob, () => bob.CmdRespondTradeInvite(alice.netId, true));
            var window = Panel("TradeWindowUI");
            Assert.True(window.gameObject.activeSelf);
            return window;
        }

        static (Player alice, Player bob) TwoPlayers(float apart)
        {
            var alice = AccountTests.LogIn();
            var bob = Game.JoinSecondPlayer(2, "bob", alice.transform.position + new Vector3(apart, 0f, 0f));
            // An NPC or monster that wanders over bob just then would take the click instead; it is taken off the sea first.
            foreach (var npc in Physics2D.OverlapCircleAll(bob.transform.position, 0.05f).Where(c => c.GetComponent<NpcData>() != null))
                UnityEngine.Object.Destroy(npc.gameObject);
            EngineLoop.Frame();
            Game.Click(bob.transform.position);
            return (alice, bob);
        }

        [Fact]
        public void TradeSwapsTheStagedItemsOnceBothAreReady()
        {
            using var backend = new Backend("--code", "TRADE=TradeItem:1,Gold:500,Hollowball:10");
            Game.Start();
            var (alice, bob) = TwoPlayers(0.05f);
            GiftTicket();

            UseTicket();
            Assert.Contains(TradeLocalizer.Get("trade.invite_sent", "bob"), Notices());
            var prompt = Panel("TradeInvitationPrompt");
            Assert.True(prompt.gameObject.activeSelf);
            Assert.Equal(TradeLocalizer.Get("trade.invite_msg", "alice"), Text(prompt, "Message"));

            BobSends(bob, () => bob.CmdRespondTradeInvite(alice.netId, true));
            var window = Panel("TradeWindowUI");
            Assert.True(window.gameObject.activeSelf);
            Assert.False(prompt.gameObject.activeSelf);

            // Alice stages 200 gold and, through a slot, the item picker and the quantity modal, 5 hollowballs.
            window.Find("LocalOfferColumn/GoldRow/InputField").GetComponent<TMP_InputField>().text = "200";
            window.Find("LocalOfferColumn/SlotsGrid/Slot_0").GetComponent<Button>().onClick.Invoke();
            Panel("TradeItemPickerModal").Find("ScrollView/Viewport/Content/Item_Hollowball").GetComponent<Button>().onClick.Invoke();
            var quantity = Panel("TradeQuantityModal");
            quantity.Find("InputRow/InputField").GetComponent<TMP_InputField>().text = "5";
            quantity.Find("ButtonRow/Btn_Apply").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("5", Text(window, "LocalOfferColumn/SlotsGrid/Slot_0/Count"));
            var eliteballs = new TradeItemEntry { SlotIndex = 0, ItemKey = "Eliteball", Quantity = 2 };
            BobSends(bob, () => bob.CmdUpdateTradeOffer(JsonUtility.ToJson(new TradeOffer { Pearl = 30, Items = { eliteballs } })));
            Assert.Equal("30", Text(window, "PartnerOfferColumn/PearlRow/ValueText"));
            Assert.Equal("2", Text(window, "PartnerOfferColumn/SlotsGrid/Slot_0/Count"));
            window.Find("LocalOfferColumn/Btn_Confirm").GetComponent<Button>().onClick.Invoke();
            BobSends(bob, () => bob.CmdSetTradeReady(true));
            Assert.Equal(TradeLocalizer.Get("trade.bottom_both_confirmed"), Text(window, "BottomBar/InfoText"));

            Game.Until(() => !window.gameObject.activeSelf, what: "the swap");
            Assert.Contains(TradeLocalizer.Get("trade.completed_msg"), Notices());
            // Each side's logbook line: alice gave her gold and hollowballs for bob's pearls and eliteballs, bob the reverse.
            // (Both completions run on alice's one client here, the second undoing the first on her balances: not checked.)
            string gold = "200 " + TradeItemHelper.GetItemDisplayName("Gold") + ", 5 " + TradeItemHelper.GetItemDisplayName("Hollowball");
            string pearls = "30 " + TradeItemHelper.GetItemDisplayName("Pearl") + ", 2 " + TradeItemHelper.GetItemDisplayName("Eliteball");
            var lines = Notices().Split('\n');
            Assert.Contains(lines, l => l.IndexOf(gold) >= 0 && l.IndexOf(pearls) > l.IndexOf(gold));
            Assert.Contains(lines, l => l.IndexOf(pearls) >= 0 && l.IndexOf(gold) > l.IndexOf(pearls));
        }

        [Fact]
        public void NoInvitationWithoutATicketOrOutOfReach()
        {
            using var backend = new Backend("--code", "TRADE=TradeItem:1,Gold:500,Hollowball:10");
            Game.Start();
            TwoPlayers(TradeManager.MaxTradeDistance + 0.02f);

            UseTicket();
            Assert.Contains(TradeLocalizer.Get("trade.no_ticket"), Notices());

            GiftTicket();
            UseTicket();
            Assert.Contains(TradeLocalizer.Get("trade.too_far"), Notices());
            Assert.Null(Panel("TradeInvitationPrompt"));
            Assert.Null(Panel("TradeWindowUI"));
        }

        [Fact]
        public void ACancelledTradeEndsWithoutASwap()
        {
            using var backend = new Backend("--code", "TRADE=TradeItem:1,Gold:500,Hollowball:10");
            Game.Start();
            var (alice, bob) = TwoPlayers(0.05f);
            GiftTicket();

            var window = OpenTrade(alice, bob);
            window.Find("BottomBar/Btn_CancelTrade").GetComponent<Button>().onClick.Invoke();
            Assert.False(window.gameObject.activeSelf);
            Assert.Contains(TradeLocalizer.Get("trade.cancelled_prefix", "alice ticareti iptal etti."), Notices());

            OpenTrade(alice, bob);
            bob.CmdCancelTradeSession();
            Assert.False(window.gameObject.activeSelf);
            Assert.Contains(TradeLocalizer.Get("trade.cancelled_prefix", "bob ticareti iptal etti."), Notices());

            // Bob sails out of reach (his client's CmdSetDestination): the server ends the trade.
            OpenTrade(alice, bob);
            typeof(PlayerMovementController).GetMethod("CmdSetDestination", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(bob.GetComponent<PlayerMovementController>(), new object[] { (Vector2)bob.transform.position + new Vector2(0.2f, 0f) });
            string tooFar = TradeLocalizer.Get("trade.cancelled_prefix", "Mesafe sınırı aşıldığı veya oyuncu ayrıldığı için ticaret iptal edildi.");
            Game.Until(() => Notices().Contains(tooFar), what: "the cancellation");
            Assert.False(window.gameObject.activeSelf);
            Assert.DoesNotContain(TradeLocalizer.Get("trade.completed_msg"), Notices());
        }
    }
}
