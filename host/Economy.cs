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

            // The ship page's cannon rows (a picture, a count, the row's BallInfo) and the transfer panel.
            foreach (var draft in new[] { canvas.UIShipEquippedDraft, canvas.UIShipInventoryDraft })
            {
                draft.AddComponent<BallInfo>();
                Child(draft, "BallImage").AddComponent<Image>();
                Child(draft, "Count").AddComponent<TextMeshProUGUI>();
            }
            var balls = Scene.Get<BallController>();
            balls.TransferSlider.wholeNumbers = true;
            balls.TransferSlider.onValueChanged.AddListener(_ => balls.SliderValueChanged());
            balls.TransferCountInput.onValueChanged.AddListener(balls.InputValueChanged);
            Child(balls.TransferGO, "TransferButton").AddComponent<Button>().onClick.AddListener(balls.TransferBallVoid);
            Child(balls.TransferGO, "CloseButton").AddComponent<Button>().onClick.AddListener(balls.CloseTransferBallUI);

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
                Child(entry, "BuyButton").AddComponent<Button>().onClick.AddListener(() => net.MarketBuy(item.gameObject));
            }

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
                Child(row, "BidButton").AddComponent<Button>().onClick.AddListener(() => tender.BidToTender(lot));
            }
            var timer = canvas.TenderGO.AddComponent<TenderTimerController>();
            Scene.Wire(timer);
            Child(tender.TenderBidResultGO, "CloseButton").AddComponent<Button>().onClick.AddListener(tender.CloseTenderBidResultGO);

            // The code, profile and spy panels' buttons.
            Child(canvas.EnterCodeUI, "EnterButton").AddComponent<Button>().onClick.AddListener(net.EnterCode);
            Child(net.GetProfileGO, "GetButton").AddComponent<Button>().onClick.AddListener(() => net.GetProfile("PKey"));
            Child(canvas.SpyGO, "SpyButton").AddComponent<Button>().onClick.AddListener(() => net.SpyVoid("PKey"));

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
