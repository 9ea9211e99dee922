/*
 * Holds one trade between two players: each side's offer and ready flag, plus an id, start time
 * and swapping flag.
 */
using UnityEngine;
using Mirror;

namespace LeagueOfSea.Trade
{
    public class TradeSession
    {
        public uint SessionId;
        public Player PlayerA;
        public Player PlayerB;

        public TradeOffer OfferA = new TradeOffer();
        public TradeOffer OfferB = new TradeOffer();

        public bool ReadyA;
        public bool ReadyB;

        public float StartTime;
        public bool IsSwapping;
    }
}
