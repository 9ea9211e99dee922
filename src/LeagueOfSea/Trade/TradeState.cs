/*
 * Coarse trade stages, from no trade through completion or cancellation.
 */
namespace LeagueOfSea.Trade
{
    public enum TradeState
    {
        /// <summary>
        /// First member, so an unset TradeState reads as None.
        /// </summary>
        None,
        Inviting,
        Trading,
        Confirmed,
        Completed,
        Cancelled
    }
}
