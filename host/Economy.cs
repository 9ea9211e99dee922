// The scene's objects and prefabs for the economy jobs: the ship page's cannon rows and designs, the market, the
// tender, the code, profile and spy panels, and the pearls of the map.
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Economy
    {
        // The market's entries: name, unit price in gold and pearls (as CanvasControllerNetwork prices them).
        static readonly (string Name, int Gold, int Pearl)[] Market =
        {
            ("Hollowball", 5, 0), ("Woodharpoon", 20, 0), ("Gunpowder", 100, 0), ("Armor", 100, 0), ("Rocket", 0, 50),
            ("SpeedStone", 0, 20), ("Cannon15I", 200000, 0),
        };

        // The tender's lots: name, paid in gold (1) or pearls (2), quantity won.
        static readonly (string Name, int PriceType, int Quantity)[] Lots = { ("Rocket", 1, 10), ("SpeedStone", 2, 5) };

        public static void Setup()
        {
            var canvas = Scene.Get<CanvasController>();
            var net = Scene.Get<CanvasControllerNetwork>();

            // The HUD's buttons of the economy's pages; the ship page's tabs, its cannon lists and the nickname page.
            Scene.Buttons(Scene.Shared("GamePage"), canvas.OpenShip, canvas.OpenMarket, canvas.OpenTender, canvas.OpenEnterCode, canvas.OpenSpy, net.OpenGetProfile);
            Scene.Buttons(canvas.ShipGO, canvas.OpenShipPage, canvas.OpenBallsPage, canvas.OpenDesignsPage, canvas.OpenChangeNicknamePage);
            Scene.Page(canvas.UIShipBallsPage, canvas.UIShipEquippedParent, canvas.UIShipInventoryParent);
            Scene.Buttons(canvas.UIChangeNicknamePage, canvas.ChangeNicknameVoid, canvas.CloseChangeNicknamePage);

            // The ship page's cannon rows (a picture, a count, the row's BallInfo, a click that opens the transfer
            // panel for the row) and the transfer panel.
            var balls = Scene.Get<BallController>();
            foreach (var draft in new[] { canvas.UIShipEquippedDraft, canvas.UIShipInventoryDraft })
            {
                Child(draft, "BallImage").AddComponent<Image>();
                Child(draft, "Count").AddComponent<TextMeshProUGUI>();
                Scene.Button(draft, balls.TransferBallUI, draft.AddComponent<BallInfo>());
            }
            balls.TransferSlider.wholeNumbers = true;
            balls.TransferSlider.onValueChanged.AddListener(_ => balls.SliderValueChanged());
            balls.TransferCountInput.onValueChanged.AddListener(balls.InputValueChanged);
            Scene.Buttons(balls.TransferGO, balls.TransferBallVoid, balls.CloseTransferBallUI);

            // Each design: eight ship pictures (the eight headings) and two for the menus; an entry on the designs page.
            var designs = Scene.Get<DesignController>();
            foreach (var name in designs.DesignFeaturesDict.Keys)
            {
                var sprites = new DesignSprites { key = name };
                for (int i = 0; i < 8; i++) sprites.value.Add(Resources.Load<Sprite>(name + i));
                designs.DesignSpritesList.Add(sprites);
                var pictures = new DesignSprites { key = name };
                pictures.value.Add(Resources.Load<Sprite>(name + "Picture"));
                pictures.value.Add(Resources.Load<Sprite>(name + "Icon"));
                designs.DesignPicturesList.Add(pictures);
                var entry = Child(canvas.UIShipDesignsPage, name);
                var info = entry.AddComponent<DesignInfo>();
                info.Name = name;
                entry.AddComponent<Image>().sprite = pictures.value[0];
                entry.AddComponent<Button>().onClick.AddListener(() => designs.ChangeDesign(info));
            }

            // The market: its list "Content" of entries (picture, name, amount field, price, buy button); the
            // discount controller sits on the market, so each opening computes the discount; the cannon prices show it.
            var content = Child(canvas.MarketGO, "Content");
            content.AddComponent<VerticalLayoutGroup>();
            var discount = Scene.Get<MarketDiscountController>();
            discount.transform.SetParent(canvas.MarketGO.transform, false);
            foreach (var (name, gold, pearl) in Market)
            {
                var entry = Child(content, name);
                Child(entry, "ItemImage").AddComponent<Image>().sprite = Resources.Load<Sprite>(name);
                Child(entry, "ItemName").AddComponent<TextMeshProUGUI>().text = name;
                var item = entry.AddComponent<ItemInfo>();
                item.Name = item.UIName = name;
                item.Gold = gold;
                item.Pearl = pearl;
                item.PaymentAmountINP = Child(entry, "Amount").AddComponent<TMP_InputField>();
                var price = Child(entry, "Price").AddComponent<TextMeshProUGUI>();
                price.text = (gold > 0 ? gold : pearl).ToString("n0").Replace(',', '.');
                if (name.Contains("Cannon")) discount.DiscountTMPs.Add(price);
                Scene.Button(entry, net.MarketBuy, entry);
            }
            // The deck's panel shows the next deck's price whenever the market opens.
            Scene.Wire(Child(canvas.MarketGO, "Deck").AddComponent<MarketDeckController>());

            // The tender: one lot a row (its bid field, the current highest bidder, a bid button) and the timer.
            var tender = Scene.Get<TenderController>();
            foreach (var (name, type, quantity) in Lots)
            {
                var row = Child(canvas.TenderGO, name);
                var lot = row.AddComponent<TenderObject>();
                lot.Name = name;
                lot.PriceType = type;
                lot.Quantity = quantity;
                lot.Inputfield = Child(row, "Bid").AddComponent<TMP_InputField>();
                var highest = Child(row, "CurrentBid").AddComponent<TextMeshProUGUI>();
                highest.text = "-";
                tender.TenderCurrentBidTMPSList.Add(new TenderObjectsS { key = name, value = highest });
                Scene.Button(row, tender.BidToTender, lot);
            }
            var timer = canvas.TenderGO.AddComponent<TenderTimerController>();
            Scene.Wire(timer);
            Scene.Buttons(tender.TenderBidResultGO, tender.CloseTenderBidResultGO);

            // The code, profile and spy panels' buttons.
            Scene.Buttons(canvas.EnterCodeUI, net.EnterCode);
            Scene.Button(net.GetProfileGO, net.GetProfile, "PKey");
            Scene.Buttons(net.GetProfileGO, net.CloseGetProfile);
            Scene.Buttons(net.ProfilePage, net.CloseProfilePage);
            Scene.Button(canvas.SpyGO, net.SpyVoid, "PKey");

            // The pearl: a small trigger tagged "Pearl" that the ship sails onto, with its two cross-fading pictures.
            var prefab = EngineLoop.MakePrefab(new GameObject("Pearl"));
            prefab.tag = "Pearl";
            prefab.AddComponent<NetworkIdentity>();
            var collider = prefab.AddComponent<CircleCollider2D>();
            collider.radius = 0.01f;
            collider.isTrigger = true;
            Scene.Wire(prefab.AddComponent<PearlController>());
            var effect = prefab.AddComponent<PearlEffect>();
            effect.rendererA = Child(prefab, "A").AddComponent<SpriteRenderer>();
            effect.rendererB = Child(prefab, "B").AddComponent<SpriteRenderer>();
            Scene.Wire(effect);
            var pearls = Scene.Get<PearlSpawnSystem>();
            pearls.Pearl1PrefabList.Add(prefab);
            pearls.PearlCount1 = 1;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
