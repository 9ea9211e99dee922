// The scene's objects and prefabs for the trade jobs.
using LeagueOfSea.Trade;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Trade
    {
        public static void Setup()
        {
            // TradeManager and TradeUIController stand once in the scene, where their Instance finds them (each destroys
            // a second copy of itself, so neither can sit on the player prefab). The UI's prefab overrides stay empty:
            // it builds its panels in code.
            var trade = new GameObject("TradeManager");
            trade.AddComponent<TradeManager>();
            trade.AddComponent<TradeUIController>();

            // The item menu's row the TradeItem row is cloned from (CanvasController.SetupItemMenuTradeItem via the
            // PirateTicket row): a name and a slot with its picture, timer and count.
            var menu = Scene.Get<CanvasController>().ItemMenuGO.transform;
            var layout = menu.Find("Layout") ?? Child(menu, "Layout");
            if (layout.Find("SpeedStone") == null && layout.Find("Gunpowder") == null)
            {
                var row = Child(layout, "SpeedStone");
                Child(row, "HarpoonName").gameObject.AddComponent<TextMeshProUGUI>();
                var slot = Child(row, "SpeedStone").gameObject;
                slot.AddComponent<Image>();
                slot.AddComponent<ItemName>().Name = "SpeedStone";
                slot.AddComponent<Button>();
                Child(slot.transform, "Image").gameObject.AddComponent<Image>();
                Child(slot.transform, "Time").gameObject.AddComponent<TextMeshProUGUI>();
                Child(slot.transform, "HarpoonCount").gameObject.AddComponent<TextMeshProUGUI>();
            }
        }

        static Transform Child(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.transform;
        }
    }
}
