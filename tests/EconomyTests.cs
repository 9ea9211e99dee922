using System;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // Equip cannons, designs, market, tender, gift code, profile, spy, pearls.
    public class EconomyTests
    {
        static CanvasController Canvas => Game.Get<CanvasController>();
        static CanvasControllerNetwork Net => Game.Get<CanvasControllerNetwork>();
        static DatabaseController Db => Game.Get<DatabaseController>();

        static string KillInfo() => string.Join("\n", Canvas.KillInfoParent.GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.text));

        // A click on a scene button found by its path under a panel.
        static void Click(GameObject panel, string path) => panel.transform.Find(path).GetComponent<Button>().onClick.Invoke();

        // The backend stand-in with its options, and the game.
        static Backend Begin(params string[] options) { var backend = new Backend(options); Game.Start(); return backend; }

        // Enters a gift code through the code panel; returns when the reply has come.
        static void EnterCode(string code)
        {
            Canvas.OpenEnterCode();
            Net.EnterCodeINP.text = code;
            Click(Canvas.EnterCodeUI, "EnterCode");
            Game.Until(() => !Net.EnterCodeWaitGO.activeSelf, what: "the code's reply");
        }

        static Player LogInWith(string code) { Player me = AccountTests.LogIn(); EnterCode(code); return me; }

        // What the backend holds for the player, from a later player_data reply.
        static string Stored()
        {
            string reply = null;
            Game.Get<ClientSocketController>().Send("player_data", "{\"username\":\"alice\",\"password\":\"secret1\"}", r => reply = r);
            Game.Until(() => reply != null, what: "the player_data reply");
            return reply;
        }

        static BallInfo Row(GameObject parent, string name) =>
            parent.GetComponentsInChildren<BallInfo>(true).Single(b => b.Name == name && b.gameObject.activeSelf);

        // A click on a cannon row opens the transfer panel; the count is typed and the transfer button clicked.
        static void Transfer(BallController balls, GameObject side, string count)
        {
            Click(Row(side, "15").gameObject, "TransferBallUI");
            balls.TransferCountInput.text = count;
            Click(balls.TransferGO, "TransferBallVoid");
            EngineLoop.Frame();
        }

        // The inventory row's transfer moves the typed count onto the ship.
        [Fact]
        public void CannonsMoveFromTheStockOntoTheShip()
        {
            using var backend = Begin("--code", "GUNS=Cannon15I:12");
            LogInWith("GUNS");
            var balls = Game.Get<BallController>();
            Canvas.OpenShip();
            Canvas.OpenBallsPage();

            Transfer(balls, Canvas.UIShipInventoryParent, "10");
            Assert.Equal(10, Row(Canvas.UIShipEquippedParent, "15").Count);
            Assert.Equal(2, Row(Canvas.UIShipInventoryParent, "15").Count);
            Assert.Equal("10/15", balls.CurrentAndTotalBallTMP.text);
            Assert.False(balls.TransferGO.activeSelf);
            Game.Until(() => Stored().Contains("\"Cannon15E\":10"), what: "the stored cannons");
        }

        // The ship takes no more than its design's cannons (15 for the Boat); the stock side has no cap.
        [Fact]
        public void TheShipTakesCannonsOnlyUpToItsDesignsCap()
        {
            using var backend = Begin("--code", "GUNS=Cannon15I:20");
            LogInWith("GUNS");
            var balls = Game.Get<BallController>();

            balls.TransferBallUI(Row(Canvas.UIShipInventoryParent, "15"));
            Assert.Equal(15, balls.TransferSlider.maxValue);
            balls.TransferCountInput.text = "20";
            Assert.Equal("15", balls.TransferCountInput.text);
            Click(balls.TransferGO, "TransferBallVoid");
            EngineLoop.Frame();
            Assert.Equal("15/15", balls.CurrentAndTotalBallTMP.text);
            balls.TransferBallUI(Row(Canvas.UIShipInventoryParent, "15"));
            Assert.False(balls.TransferGO.activeSelf);
            Assert.Contains("Gemi top kapasitesi dolu!", KillInfo());
            Transfer(balls, Canvas.UIShipEquippedParent, "15");
            Assert.Equal(20, (int)Db.Cannon15I);
            Assert.Equal("0/15", balls.CurrentAndTotalBallTMP.text);
        }

        // A design the player's EP allows is taken; the ship and the ship page show it.
        [Fact]
        public void ADesignTheEpAllowsIsTakenAndShown()
        {
            using var backend = Begin("--code", "EP=Ep:5000");
            Player me = LogInWith("EP");

            Click(Canvas.UIShipDesignsPage, "Elite1");
            EngineLoop.Frame();
            Assert.Equal("Elite1", me.DesignName);
            Assert.StartsWith("Elite1", me.GetComponent<PlayerMovementController>().ShipSprite.sprite.name);
            Assert.Equal("Elite1Picture", Canvas.UIShipShipImage.sprite.name);
            Game.Until(() => Stored().Contains("\"Design\":\"Elite1\""), what: "the stored design");
        }

        // An elite design above the player's EP, and a special design not owned, are refused; once a code grants
        // the special design it is taken.
        [Fact]
        public void ADesignIsRefusedWithoutTheEpOrTheSpecialDesign()
        {
            using var backend = Begin("--code", "SKIN=[Design]Frostbite:1");
            Player me = AccountTests.LogIn();

            Click(Canvas.UIShipDesignsPage, "Elite1");
            Click(Canvas.UIShipDesignsPage, "Frostbite");
            EngineLoop.Frame();
            Assert.Equal("Boat", me.DesignName);
            Assert.Equal("Boat", (string)Db.Design);
            Assert.Contains("'DontHaveDesign'", KillInfo());
            EnterCode("SKIN");
            Click(Canvas.UIShipDesignsPage, "Frostbite");
            EngineLoop.Frame();
            Assert.Equal("Frostbite", me.DesignName);
        }

        // Types the amount into a market entry and clicks its buy button.
        static void Buy(string item, string amount)
        {
            var entry = Canvas.MarketGO.transform.Find("Content/" + item).gameObject;
            entry.transform.Find("Amount").GetComponent<TMP_InputField>().text = amount;
            Click(entry, "MarketBuy");
        }

        static string Price(string item) => Canvas.MarketGO.transform.Find("Content/" + item + "/Price").GetComponent<TextMeshProUGUI>().text;

        // A purchase takes the price, adds the items and logs send_market.
        [Fact]
        public void AMarketPurchaseTakesTheGoldAndAddsTheItems()
        {
            using var backend = Begin("--code", "GOLD=Gold:1000");
            LogInWith("GOLD");
            Canvas.OpenMarket();

            Buy("Hollowball", "10");
            EngineLoop.Frame();
            Assert.Equal(950, (long)Db.Gold);
            Assert.Equal("950", Canvas.GoldValueTMP.text);
            Assert.Equal(10, (long)Db.Hollowball);
            Assert.Contains("'BoughtSuccessfuly'", KillInfo());
            Assert.False(Net.MarketCantClickGO.activeSelf);
            Game.Until(() => backend.Log.ToList().Any(l => l.Contains("send_market -> success")), what: "the market log");
        }

        // Too little gold for the whole amount, or no amount, buys nothing and logs nothing.
        [Fact]
        public void AMarketPurchaseIsRefusedWithTooLittleGold()
        {
            using var backend = Begin("--code", "GOLD=Gold:1000");
            LogInWith("GOLD");
            Canvas.OpenMarket();

            Buy("Hollowball", "201");
            Buy("Hollowball", "");
            // 858993460 at 5 gold is 4294967300, past the int range.
            Buy("Hollowball", "858993460");
            EngineLoop.Run(0.5f);
            Assert.Equal(1000, (long)Db.Gold);
            Assert.Equal(0, (long)Db.Hollowball);
            Assert.False(Net.MarketCantClickGO.activeSelf);
            Assert.DoesNotContain(backend.Log.ToList(), l => l.Contains("send_market"));
        }

        // VIP takes 5% and two islands of the player's fleet 10% off the cannons, shown on the open market;
        // other items pay the full price.
        [Fact]
        public void VipAndTheFleetsIslandsDiscountTheCannons()
        {
            using var backend = Begin("--code", "GOLD=Gold:300000");
            LogInWith("GOLD");
            // The player is a VIP and its fleet holds two islands, as player_data and island_data would say.
            Db.Vip = true;
            Db.Fleet = "SEA";
            var islands = Game.Get<IslandController>().IslandMaps;
            islands[0].Tag = islands[1].Tag = "SEA";

            Canvas.OpenMarket();
            Assert.Equal("170.000", Price("Cannon15I"));
            Assert.StartsWith("15% ", Canvas.MarketDiscountTMP.text);
            Buy("Cannon15I", "1");
            Buy("Hollowball", "100");
            EngineLoop.Frame();
            Assert.Equal(300000 - 170000 - 500, (long)Db.Gold);
            Assert.Equal(1, (int)Db.Cannon15I);
            Canvas.OpenMarket();
            Assert.Equal("200.000", Price("Cannon15I"));
        }

        // What the second player's client sends for a bid (it has no UI of its own).
        static void BidAs(Player player, string lot, int price) =>
            typeof(TenderController).GetMethod("BidToTenderCMD", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(Game.Get<TenderController>(), new object[] { player.gameObject, player.Name, player.Id.ToString(), lot, price, null });

        static void Bid(string lot, string price)
        {
            var row = Canvas.TenderGO.transform.Find(lot).gameObject;
            row.transform.Find("Bid").GetComponent<TMP_InputField>().text = price;
            Click(row, "BidToTender");
            EngineLoop.Frame();
        }

        static string Highest(string lot) => Canvas.TenderGO.transform.Find(lot + "/CurrentBid").GetComponent<TextMeshProUGUI>().text;

        // A higher bid takes the gold, shows the new highest bidder and tells the outbid one; at the tender's end the
        // winner gets the lot, or at the next login when offline then. The second player has no client of its own: the line its TargetRpc carries shows on the one HUD.
        [Fact]
        public void AHigherTenderBidTakesTheGoldAndTellsTheOutbidPlayer()
        {
            using var backend = Begin("--code", "GOLD=Gold:1000");
            LogInWith("GOLD");
            var bob = Game.JoinSecondPlayer(2, "bob", new Vector3(0.2f, 0.2f, 0f));
            Canvas.OpenTender();
            BidAs(bob, "Rocket", 100);
            Assert.Equal("bob", Highest("Rocket"));

            Bid("Rocket", "150");
            Assert.Equal(850, (long)Db.Gold);
            Assert.Equal("alice", Highest("Rocket"));
            Assert.Equal("alice", Game.Get<TenderController>().TenderCurrentBids["Rocket"]);
            Assert.Contains("'YouWon'", Game.Get<TenderController>().TenderBidResultTMP.text);
            Assert.Contains("'YouLostBid'", KillInfo());
            Assert.NotEqual("", Canvas.TenderGO.GetComponent<TenderTimerController>().TimerTMP.text);

            // Bob wins a lot but is offline when the tender ends: he gets it when he logs in again.
            BidAs(bob, "SpeedStone", 20);
            bob.connectionToClient.Disconnect();
            EngineLoop.Frame();
            long stones = (long)Db.SpeedStone;

            Game.Get<TenderController>().GiveItemsAndResetTender();
            Assert.Equal(10, (long)Db.Rocket);
            Assert.Equal("-", Highest("Rocket"));
            Assert.Equal(stones, (long)Db.SpeedStone);
            Game.JoinSecondPlayer(2, "bob", new Vector3(0.2f, 0.2f, 0f));
            Assert.Equal(stones + 5, (long)Db.SpeedStone);
        }

        // A bid beyond the player's gold or pearls is refused before it is sent; one not above the highest loses.
        [Fact]
        public void ATenderBidIsRefusedWithoutTheMoneyOrBelowTheHighest()
        {
            using var backend = Begin("--code", "GOLD=Gold:1000,Pearl:10");
            LogInWith("GOLD");
            var bob = Game.JoinSecondPlayer(2, "bob", new Vector3(0.2f, 0.2f, 0f));
            var tender = Game.Get<TenderController>();
            Canvas.OpenTender();

            Bid("Rocket", "1001");
            Bid("SpeedStone", "11");
            Assert.Equal("Not enough money.", tender.TenderBidResultTMP.text);
            Assert.Equal(1000, (long)Db.Gold);
            Assert.Equal(10, (long)Db.Pearl);
            Assert.Equal("-", Highest("Rocket"));
            Assert.Equal("-", Highest("SpeedStone"));
            BidAs(bob, "SpeedStone", 20);
            Bid("SpeedStone", "10");
            Assert.Equal("bob", Highest("SpeedStone"));
            Assert.Contains("'YouLost'", tender.TenderBidResultTMP.text);
            Assert.Equal(10, (long)Db.Pearl);
        }

        // A code of the backend grants its items.
        [Fact]
        public void AGiftCodeGrantsItsItems()
        {
            using var backend = Begin("--code", "NAME=Gold:100,Pearl:5");

            LogInWith("NAME");
            Assert.Equal(100, (long)Db.Gold);
            Assert.Equal(5, (long)Db.Pearl);
            Assert.Equal("100", Canvas.GoldValueTMP.text);
            Assert.Contains("'PrizeWon'", KillInfo());
            Assert.Equal("", Net.EnterCodeINP.text);
        }

        // An unknown code shows the backend's error; an empty one sends nothing.
        [Fact]
        public void AnUnknownGiftCodeShowsTheBackendsError()
        {
            using var backend = Begin("--code", "NAME=Gold:100,Pearl:5");

            LogInWith("OTHER");
            Assert.Contains("Invalid code!", KillInfo());
            Assert.Equal(0, (long)Db.Gold);
            Net.EnterCodeINP.text = "  ";
            Click(Canvas.EnterCodeUI, "EnterCode");
            EngineLoop.Run(0.3f);
            Assert.Single(backend.Log.ToList(), l => l.Contains("enter_code"));
        }

        // A player's id shows their profile; an unknown id shows "Profile not found!".
        [Fact]
        public void AProfileLookUpShowsTheProfileOrNotFound()
        {
            using var backend = Begin();
            AccountTests.Registered("bob", "secret2");
            AccountTests.LogIn();

            Net.OpenGetProfile();
            Net.GetProfileIDINP.text = "1";
            Click(Net.GetProfileGO, "GetProfile");
            Game.Until(() => Net.ProfilePage.activeSelf, what: "the profile page");
            Assert.Equal("bob", Net.ProfileNicknameTMP.text);
            Assert.Equal("1", Net.ProfileIdTMP.text);
            Assert.Equal("BoatPicture", Net.ProfileDesignIMG.sprite.name);
            Assert.False(Net.GetProfileGO.activeSelf);
            Net.OpenGetProfile();
            Net.GetProfileIDINP.text = "99";
            Click(Net.GetProfileGO, "GetProfile");
            Game.Until(() => KillInfo().Contains("Profile not found!"), what: "the backend's error");
        }

        // The spy shows an online player's map and square for 50 pearls, or that the player is not online.
        [Fact]
        public void TheSpyShowsWhereAnOnlinePlayerIs()
        {
            using var backend = Begin("--code", "PEARL=Pearl:100");
            LogInWith("PEARL");
            Game.JoinSecondPlayer(7, "bob", new Vector3(0.2f, 0.2f, 0f));
            Canvas.OpenSpy();

            Net.SpyIDINP.text = "7";
            Click(Canvas.SpyGO, "SpyVoid");
            Assert.Equal("1/1 - 33 / AP", Net.SpyResultTMP.text);
            Assert.Equal(50, (long)Db.Pearl);
            Net.SpyIDINP.text = "8";
            Click(Canvas.SpyGO, "SpyVoid");
            Assert.Equal("No translation found for 'NotOnline' in Localization", Net.SpyResultTMP.text);
            // With no pearls left the spy takes nothing and shows nothing.
            Net.SpyIDINP.text = "7";
            Click(Canvas.SpyGO, "SpyVoid");
            Assert.Equal(0, (long)Db.Pearl);
            Assert.Equal("No translation found for 'NotOnline' in Localization", Net.SpyResultTMP.text);
        }

        // The player's holdings of the pearls' prizes, in PearlPrizeList1's order.
        static long[] Holdings() => new long[] { Db.Gold, Db.Tp, Db.Pearl, Db.Hollowball, Db.Eliteball, Db.Woodharpoon, Db.Eliteharpoon };

        static PearlController PearlOf(string map) =>
            NetworkServer.spawned.Values.Select(i => i.GetComponent<PearlController>()).First(p => p != null && p.Map == map);

        // A click on a pearl of the map sails the ship onto it; it is collected, gives one of its prizes and
        // moves elsewhere.
        [Fact]
        public void SailingOntoAPearlCollectsItsPrize()
        {
            using var backend = Begin();
            Player me = AccountTests.LogIn();
            var pearl = PearlOf("1/1");
            // The pearl lies where no tower stands (a tower there would take the click).
            var at = pearl.transform.position = new Vector3(0.2f, 0.1f, 0f);
            var before = Holdings();
            // The ship starts a short sail from the pearl.
            var start = at + new Vector3(0.05f, 0f, 0f);
            Game.Teleport(me, start);

            Game.Click(at);
            for (int i = 0; i < 60 * 60 && pearl.transform.position == at; i++) EngineLoop.Frame();
            Assert.True(Vector2.Distance(me.transform.position, at) <= 0.01f);
            Assert.True(Vector2.Distance(pearl.transform.position, at) > 0.35f);
            var gained = Holdings().Zip(before, (a, b) => a - b).ToArray();
            int prize = Array.FindIndex(gained, g => g != 0);
            var prizes = Game.Get<PearlSpawnSystem>().PearlPrizeList2;
            Assert.InRange(gained[prize], prizes[prize] - 2, prizes[prize] + 9);
            Assert.Single(gained, g => g != 0);
        }

        // The server gives a pearl only to a ship on it, and only once until it has moved.
        [Fact]
        public void APearlIsRefusedFromAfarAndGivenOnce()
        {
            using var backend = Begin();
            Player me = AccountTests.LogIn();
            var pearl = PearlOf("1/1");
            var before = Holdings();

            me.transform.position = pearl.transform.position + new Vector3(0.02f, 0f, 0f);
            pearl.CmdCollect(me.gameObject);
            Assert.False(pearl.collected);
            me.transform.position = pearl.transform.position;
            pearl.CmdCollect(me.gameObject);
            pearl.CmdCollect(me.gameObject);
            Assert.True(pearl.collected);
            Assert.Single(Holdings().Zip(before, (a, b) => a - b), g => g != 0);
        }
    }
}
