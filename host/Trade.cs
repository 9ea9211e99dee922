// The scene's objects and prefabs for the trade jobs.
using LeagueOfSea.Trade;
using UnityEngine;

namespace Host
{
    public static class Trade
    {
        public static void Setup()
        {
            // TradeManager and TradeUIController stand once in the scene, where their Instance finds them (each destroys
            // a second copy of itself, so neither can sit on the player prefab). The UI's prefab overrides stay empty:
            // it builds its panels in code. The item menu's rows (host/Combat.cs) hold the one that the TradeItem row is
            // cloned from.
            var trade = new GameObject("TradeManager");
            trade.AddComponent<TradeManager>();
            trade.AddComponent<TradeUIController>();
        }
    }
}
