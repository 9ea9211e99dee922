/*
 * Two enums for tests: four test tiers, ordered from single-feature coverage to production-like
 * scenarios, and the stages of one trade session.
 */
using System;
using UnityEngine;
using LeagueOfSea.Trade;

namespace LeagueOfSea.Tests
{
    public enum TestTier
    {
        Tier1_FeatureCoverage,           // Single feature variations
        Tier2_BoundaryCornerCases,       // Edge cases & boundary conditions
        Tier3_CrossFeatureCombinations,  // Cross-feature interactions
        Tier4_RealWorldScenarios         // Production-like scenarios
    }

    /// <summary>
    /// Finer than TradeState: confirmation is split per player, and prompt and countdown stages are
    /// added; nothing here maps one enum onto the other.
    /// </summary>
    public enum TradeSessionState
    {
        Uninitialized,
        InvitationPending,
        PromptDisplayed,
        ActiveStaging,
        PlayerAConfirmed,
        PlayerBConfirmed,
        MutuallyConfirmed,
        ExecutionCountdown,
        Completed,
        Cancelled
    }
}
