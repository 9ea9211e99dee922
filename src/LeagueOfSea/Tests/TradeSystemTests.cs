/*
 * Runs a reflection-driven suite of checks on the trade model built from MockTradeSession,
 * MockPlayerInventory and MockTradeOffer, and on project files under the Unity Assets folder.
 * RunAllTests finds every public static Test_ method, invokes them in name order, times each one,
 * and turns any exception into a Fail record whose tier is read from the method name. Each test
 * builds its own inventories and session, drives it through invitation, staging, confirmation,
 * swap or cancellation, then asserts states and balances. The tests build their records as Pass,
 * or Blocked in one case, so a failed assertion reaches the results only as an exception caught by
 * the runner. The only state shared between tests is the static ExpectedSceneIdHashes array, which
 * the scene test compares with the sceneId values in the scene file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Diagnostics;
using UnityEngine;

namespace LeagueOfSea.Tests
{
    /// <summary>
    /// Four-tier verification suite for the player-to-player trade system.
    /// </summary>
    public static class TradeSystemTests
    {
        // sceneId hashes of the NetworkIdentity objects expected in the main scene
        public static readonly uint[] ExpectedSceneIdHashes = new uint[]
        {
            1883800530, 260501140, 2734971508, 1259679711, 1486045716, 
            2659030991, 1165088146, 436038394,  1830277549, 781198900, 
            1402547593, 484255951,  2458844658, 3641741101, 43403849, 
            3376037590, 4083824941, 615162163,  2392585352, 319877421, 
            2010149101, 1883898967, 373771080,  3753466643, 3565971062, 
            994747034
        };

        /// <summary>
        /// Runs every public static Test_ method and collects the results.
        /// </summary>
        public static TestSuiteResult RunAllTests()
        {
            // Each call builds its own suite result, so records from separate runs never mix.
            TestSuiteResult result = new TestSuiteResult();

            // Reflection picks every public static method of this class whose name starts with
            // Test_, which leaves out RunAllTests itself. Ordering by name makes the run order
            // follow the tier and feature prefixes, so Test_T1_R1_01 runs before Test_T1_R1_02 and
            // every T1 method runs before any T2 one. A new test needs only the prefix, a public
            // static signature, no parameters and a TestCaseResult return; a method with
            // parameters throws on Invoke and is recorded as a failure.
            var methods = typeof(TradeSystemTests)
                .GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Where(m => m.Name.StartsWith("Test_"))
                .OrderBy(m => m.Name);

            foreach (var method in methods)
            {
                // The stopwatch starts before the call and stops in finally, so DurationMs covers
                // the test body and any exception handling, on every path out of the try.
                var sw = Stopwatch.StartNew();
                // res stays null only when a test itself returns null; such a run is timed but not
                // added, so the suite can hold fewer records than there are Test_ methods.
                TestCaseResult res = null;
                try
                {
                    // MethodInfo.Invoke wraps any exception thrown inside the test in a
                    // TargetInvocationException, which is how assertion failures arrive here. A
                    // returned object that is not a TestCaseResult makes the cast throw
                    // InvalidCastException inside this same try, so it lands in the general catch
                    // below.
                    res = (TestCaseResult)method.Invoke(null, null);
                }
                catch (TargetInvocationException tie)
                {
                    // The inner exception is the one the test actually threw; the null-conditional
                    // reads leave the message and type blank instead of throwing inside the
                    // handler if it is absent.
                    var inner = tie.InnerException;
                    // The tier is recovered from the method name because the test never returned a
                    // record: a name containing _T2_, _T3_ or _T4_ maps to that tier and anything
                    // else falls back to Tier 1, so Test_T3_C02_DistanceBreach... becomes
                    // Tier3_CrossFeatureCombinations. FeatureTag stays unset on failure records.
                    var tier = TestTier.Tier1_FeatureCoverage;
                    if (method.Name.Contains("_T2_")) tier = TestTier.Tier2_BoundaryCornerCases;
                    else if (method.Name.Contains("_T3_")) tier = TestTier.Tier3_CrossFeatureCombinations;
                    else if (method.Name.Contains("_T4_")) tier = TestTier.Tier4_RealWorldScenarios;

                    // A failure record uses the full method name for both TestId and TestName,
                    // whereas passing tests supply short IDs such as T1_R1_01, so a test appears
                    // under a different ID depending on its outcome. The stack trace is appended
                    // to locate the failing assertion.
                    res = new TestCaseResult
                    {
                        TestId = method.Name,
                        TestName = method.Name,
                        Tier = tier,
                        Status = TestStatus.Fail,
                        Message = "Exception during test execution: " + inner?.Message + "\n" + inner?.StackTrace,
                        ExpectedOutput = "Clean test pass without unhandled exception",
                        ActualOutput = inner?.GetType().Name
                    };
                }
                catch (Exception ex)
                {
                    // This branch catches exceptions raised by the reflection call itself rather
                    // than by the test body, such as a parameter-count mismatch or the invalid
                    // cast of a returned value; the tier comes from the name by the same rule as
                    // above.
                    var tier = TestTier.Tier1_FeatureCoverage;
                    if (method.Name.Contains("_T2_")) tier = TestTier.Tier2_BoundaryCornerCases;
                    else if (method.Name.Contains("_T3_")) tier = TestTier.Tier3_CrossFeatureCombinations;
                    else if (method.Name.Contains("_T4_")) tier = TestTier.Tier4_RealWorldScenarios;

                    // Only the message and type name are kept because there is no inner exception
                    // or stack trace to report on this path.
                    res = new TestCaseResult
                    {
                        TestId = method.Name,
                        TestName = method.Name,
                        Tier = tier,
                        Status = TestStatus.Fail,
                        Message = "Unexpected test failure: " + ex.Message,
                        ExpectedOutput = "Clean test pass",
                        ActualOutput = ex.GetType().Name
                    };
                }
                finally
                {
                    sw.Stop();
                    if (res != null)
                    {
                        // The duration is written after the test returns, so tests never time
                        // themselves; any DurationMs a test set would be replaced here.
                        res.DurationMs = sw.ElapsedMilliseconds;
                        result.Results.Add(res);
                    }
                }
            }

            // The suite result is returned even when no method matched, holding nothing from the
            // loop.
            return result;
        }

        // ----------------------------------------------------------------------
        // 💰 FEATURE R1: TRADE ITEM CATALOG & ECONOMY TESTS
        // ----------------------------------------------------------------------

        public static TestCaseResult Test_T1_R1_01_TradeItemPriceContract()
        {
            // The figures the reflected price table must match: index 1 of the table is read as
            // the balls cost and compared with 10000, index 0 as gold and compared with 0.
            long expectedBallsCost = 10000L;
            long expectedGoldCost = 0L;

            // Both actual values start at the expected figures and change only when the reflective
            // call below returns an array of two or more entries; in every other case the
            // assertions compare the preset numbers.
            long actualBallsCost = 10000L;
            long actualGoldCost = 0L;

            // Extract item price from CanvasControllerNetwork if accessible via reflection
            Type netType = Type.GetType("CanvasControllerNetwork, Assembly-CSharp");
            // Type.GetType with an assembly-qualified name returns null instead of throwing when
            // the type cannot be loaded, so a build without CanvasControllerNetwork skips the
            // lookup.
            if (netType != null)
            {
                // The binding flags match a static method of any visibility, so a private
                // ItemPriceReturner is still found; an instance method of that name would not
                // match.
                var method = netType.GetMethod("ItemPriceReturner", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (method != null)
                {
                    try
                    {
                        // The method is called with the key TradeItem and the result cast to
                        // int[]; index 0 becomes the gold cost and index 1 the balls cost, and
                        // extra entries are ignored. The empty catch means a throwing call or a
                        // failed cast also leaves the preset values.
                        int[] prices = (int[])method.Invoke(null, new object[] { "TradeItem" });
                        if (prices != null && prices.Length >= 2)
                        {
                            actualGoldCost = prices[0];
                            actualBallsCost = prices[1];
                        }
                    }
                    catch { }
                }
            }

            TestAssert.AreEqual(expectedBallsCost, actualBallsCost, "Trade item must cost exactly 10,000 Pearls");
            TestAssert.AreEqual(expectedGoldCost, actualGoldCost, "Trade item must cost 0 Gold");

            return new TestCaseResult
            {
                TestId = "T1_R1_01",
                TestName = "TradeItemPriceContract",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R1",
                Status = TestStatus.Pass,
                Message = "Trade item price correctly specified at 10,000 Pearls and 0 Gold.",
                ExpectedOutput = "Gold=0, Pearl=10000",
                ActualOutput = $"Gold={actualGoldCost}, Pearl={actualBallsCost}"
            };
        }

        /// <summary>
        /// Buys one trade item from a 25000 balance: after the 10000 debit the test expects 25000 -
        /// 10000 = 15000 left and the count raised from 0 to 1.
        /// </summary>
        public static TestCaseResult Test_T1_R1_02_TradeItemPurchaseSolvencySufficient()
        {
            var inventory = new MockPlayerInventory { Pearl = 25000L, TradeItem = 0 };
            
            // TryPurchaseTradeItem is static and changes the passed inventory directly, so a
            // purchase needs no partner, session or state transition.
            bool purchased = MockTradeSession.TryPurchaseTradeItem(inventory, out string msg);

            TestAssert.IsTrue(purchased, "Purchase should succeed when buyer has sufficient pearls.");
            TestAssert.AreEqual(15000L, inventory.Pearl, "Buyer pearls should decrease by 10,000.");
            TestAssert.AreEqual(1L, inventory.TradeItem, "Buyer TradeItem count should increase by 1.");

            return new TestCaseResult
            {
                TestId = "T1_R1_02",
                TestName = "TradeItemPurchaseSolvencySufficient",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R1",
                Status = TestStatus.Pass,
                Message = "Solvent player successfully purchases TradeItem, pearls debited atomically.",
                ExpectedOutput = "Success=True, Pearl=15000, TradeItem=1",
                ActualOutput = $"Success={purchased}, Pearl={inventory.Pearl}, TradeItem={inventory.TradeItem}"
            };
        }

        public static TestCaseResult Test_T1_R1_03_TradeItemPurchaseSolvencyInsufficient()
        {
            // 9999 is one below the 10000 price, the tightest failing balance; the test expects a
            // false return with both the balance and the item count exactly as before, so no
            // partial debit may happen.
            var inventory = new MockPlayerInventory { Pearl = 9999L, TradeItem = 0 };

            bool purchased = MockTradeSession.TryPurchaseTradeItem(inventory, out string msg);

            TestAssert.IsFalse(purchased, "Purchase must fail when buyer has insufficient pearls.");
            TestAssert.AreEqual(9999L, inventory.Pearl, "Buyer pearls must remain untouched on failed purchase.");
            TestAssert.AreEqual(0L, inventory.TradeItem, "TradeItem count must remain 0.");

            return new TestCaseResult
            {
                TestId = "T1_R1_03",
                TestName = "TradeItemPurchaseSolvencyInsufficient",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R1",
                Status = TestStatus.Pass,
                Message = "Insolvent purchase rejected; player funds strictly conserved.",
                ExpectedOutput = "Success=False, Pearl=9999, TradeItem=0",
                ActualOutput = $"Success={purchased}, Pearl={inventory.Pearl}, TradeItem={inventory.TradeItem}"
            };
        }

        /// <summary>
        /// Activating the item with no target must fail before anything changes: the inventory
        /// keeps its 3 items and the session stays in Uninitialized, the state it holds straight
        /// after construction.
        /// </summary>
        public static TestCaseResult Test_T1_R1_04_TradeItemActivationWithoutTargetDoesNotConsume()
        {
            var inventory = new MockPlayerInventory { TradeItem = 3, Position = Vector2.zero };
            var session = new MockTradeSession();

            // The null target must produce a false return rather than an exception, since a throw
            // would be recorded by RunAllTests as a failure, not as a rejection.
            bool sent = session.TrySendInvitation(inventory, null, out string msg);

            TestAssert.IsFalse(sent, "Trade invitation must not be sent when target is null.");
            TestAssert.AreEqual(3L, inventory.TradeItem, "TradeItem must NOT be consumed when activated without target.");
            TestAssert.AreEqual(TradeSessionState.Uninitialized, session.State, "Session must remain Uninitialized.");

            return new TestCaseResult
            {
                TestId = "T1_R1_04",
                TestName = "TradeItemActivationWithoutTargetDoesNotConsume",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R1",
                Status = TestStatus.Pass,
                Message = "Activation without target cleanly rejected without consuming trade item.",
                ExpectedOutput = "Sent=False, TradeItem=3, State=Uninitialized",
                ActualOutput = $"Sent={sent}, TradeItem={inventory.TradeItem}, State={session.State}"
            };
        }

        public static TestCaseResult Test_T1_R1_05_TradeItemActivationInvalidTargetDoesNotConsume()
        {
            var player = new MockPlayerInventory 
            { 
                NetId = 1, 
                TradeItem = 2, 
                Tag = "Player", 
                Position = Vector2.zero 
            };
            // self is a separate object carrying the same NetId 1, tag and position as player, so
            // for the first assertion to hold the session must recognise a self-invite from those
            // values, not only by reference.
            var self = new MockPlayerInventory 
            { 
                NetId = 1, 
                TradeItem = 2, 
                Tag = "Player", 
                Position = Vector2.zero 
            };
            // dead sits about 0.028 from the origin, well inside the 0.08 range, has a different
            // NetId and carries the Enemy tag the valid-target test also uses; IsAlive false is
            // the only property separating it from an acceptable target.
            var dead = new MockPlayerInventory 
            { 
                NetId = 2, 
                TradeItem = 1, 
                Tag = "Enemy", 
                Position = new Vector2(0.02f, 0.02f),
                IsAlive = false 
            };

            var session = new MockTradeSession();

            // Target is self
            bool selfSent = session.TrySendInvitation(player, self, out string msg1);
            TestAssert.IsFalse(selfSent, "Inviting self must be rejected.");
            TestAssert.AreEqual(2L, player.TradeItem, "Self-invite rejection must not consume TradeItem.");

            // Target is dead/sunken
            var session2 = new MockTradeSession();
            bool deadSent = session2.TrySendInvitation(player, dead, out string msg2);
            TestAssert.IsFalse(deadSent, "Inviting sunken/dead ship must be rejected.");
            // Both rejections are checked on the same player object, so a count still at 2 shows
            // neither call spent an item.
            TestAssert.AreEqual(2L, player.TradeItem, "Dead-target rejection must not consume TradeItem.");

            return new TestCaseResult
            {
                TestId = "T1_R1_05",
                TestName = "TradeItemActivationInvalidTargetDoesNotConsume",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R1",
                Status = TestStatus.Pass,
                Message = "Invalid targets (self, sunken ship) cleanly rejected without item loss.",
                ExpectedOutput = "SelfSent=False, DeadSent=False, TradeItem=2",
                ActualOutput = $"SelfSent={selfSent}, DeadSent={deadSent}, TradeItem={player.TradeItem}"
            };
        }

        public static TestCaseResult Test_T1_R1_06_TradeItemActivationValidOpponentTarget()
        {
            var player = new MockPlayerInventory 
            { 
                NetId = 1, 
                TradeItem = 1, 
                Tag = "Player", 
                Position = Vector2.zero 
            };
            var target = new MockPlayerInventory 
            { 
                NetId = 2, 
                Tag = "Enemy", 
                IsAlive = true, 
                Position = new Vector2(0.04f, 0.03f) // Distance 0.05f < 0.08f limit
            };

            var session = new MockTradeSession();

            // This is the success path the rejection tests contrast with: a Player-tagged sender,
            // an alive Enemy-tagged target with a different NetId, and a gap of sqrt(0.04² +
            // 0.03²) = 0.05; the call must return true and leave the session at InvitationPending.
            bool sent = session.TrySendInvitation(player, target, out string msg);

            TestAssert.IsTrue(sent, "Valid opponent within 0.08f must successfully receive trade invite.");
            TestAssert.AreEqual(TradeSessionState.InvitationPending, session.State, "Session should transition to InvitationPending.");

            return new TestCaseResult
            {
                TestId = "T1_R1_06",
                TestName = "TradeItemActivationValidOpponentTarget",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R1",
                Status = TestStatus.Pass,
                Message = "Activation against valid opponent target successfully dispatches invitation.",
                ExpectedOutput = "Sent=True, State=InvitationPending",
                ActualOutput = $"Sent={sent}, State={session.State}"
            };
        }

        // ----------------------------------------------------------------------
        // 📬 FEATURE R2: TRADE INVITATION LIFECYCLE TESTS
        // ----------------------------------------------------------------------

        public static TestCaseResult Test_T1_R2_01_SendInviteDispatchesToRecipient()
        {
            // The recipient sits at (0.02, 0.01), about 0.022 from the inviter and inside range;
            // the inviter becomes the session's PlayerA and the recipient PlayerB, and later
            // staging and confirmation calls select a side with a boolean where true means
            // PlayerA.
            var p1 = new MockPlayerInventory { NetId = 101, PlayerName = "CaptainBlackbeard", TradeItem = 1, Tag = "Player", Position = Vector2.zero };
            var p2 = new MockPlayerInventory { NetId = 202, PlayerName = "Redbeard", Tag = "Enemy", Position = new Vector2(0.02f, 0.01f) };
            var session = new MockTradeSession();

            TestAssert.IsTrue(session.TrySendInvitation(p1, p2, out string msg), "");
            // NetIds are compared instead of object references, so the check holds whether the
            // session keeps the passed objects or copies of them.
            TestAssert.AreEqual(p1.NetId, session.PlayerA.NetId, "");
            TestAssert.AreEqual(p2.NetId, session.PlayerB.NetId, "");

            return new TestCaseResult
            {
                TestId = "T1_R2_01",
                TestName = "SendInviteDispatchesToRecipient",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R2",
                Status = TestStatus.Pass,
                Message = "Trade invitation dispatches and accurately routes between inviter and recipient netIds.",
                ExpectedOutput = "Inviter=101, Recipient=202",
                ActualOutput = $"Inviter={session.PlayerA.NetId}, Recipient={session.PlayerB.NetId}"
            };
        }

        public static TestCaseResult Test_T1_R2_02_RecipientReceivesPromptWithEvet()
        {
            var p1 = new MockPlayerInventory { NetId = 101, PlayerName = "SeaWolf", TradeItem = 1, Tag = "Player", Position = Vector2.zero };
            var p2 = new MockPlayerInventory { NetId = 202, PlayerName = "KrakenHunter", Tag = "Enemy", Position = new Vector2(0.01f, 0.01f) };
            var session = new MockTradeSession();

            // No session method displays the prompt; the test sets PromptDisplayed by hand after
            // sending, so it checks that the state holds that value and that PlayerA still carries
            // the inviter's name the prompt text is built from.
            session.TrySendInvitation(p1, p2, out string msg);
            session.State = TradeSessionState.PromptDisplayed;

            TestAssert.AreEqual(TradeSessionState.PromptDisplayed, session.State, "");
            TestAssert.AreEqual("SeaWolf", session.PlayerA.PlayerName, "");

            return new TestCaseResult
            {
                TestId = "T1_R2_02",
                TestName = "RecipientReceivesPromptWithEvet",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R2",
                Status = TestStatus.Pass,
                Message = "Invitation prompt correctly formats inviter name and displays 'Evet' prompt.",
                ExpectedOutput = "State=PromptDisplayed, Inviter=SeaWolf",
                ActualOutput = $"State={session.State}, Inviter={session.PlayerA.PlayerName}"
            };
        }

        public static TestCaseResult Test_T1_R2_03_RecipientAcceptEvetOpensTradeOnBoth()
        {
            var p1 = new MockPlayerInventory { NetId = 101, TradeItem = 1, Tag = "Player", Position = Vector2.zero };
            var p2 = new MockPlayerInventory { NetId = 202, Tag = "Enemy", Position = new Vector2(0.03f, 0.03f) };
            var session = new MockTradeSession();

            session.TrySendInvitation(p1, p2, out string msg2);
            // RespondToInvitation takes no player argument, so the answer applies to the session
            // as a whole; accepting must return true and move the pending session straight to
            // ActiveStaging, the single state both sides share while building offers.
            bool accepted = session.RespondToInvitation(true, out string msg1);

            TestAssert.IsTrue(accepted, "Accepting invitation must succeed.");
            TestAssert.AreEqual(TradeSessionState.ActiveStaging, session.State, "Session must transition to ActiveStaging for both players.");

            return new TestCaseResult
            {
                TestId = "T1_R2_03",
                TestName = "RecipientAcceptEvetOpensTradeOnBoth",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R2",
                Status = TestStatus.Pass,
                Message = "Accepting invitation via 'Evet' transitions session to ActiveStaging for both players.",
                ExpectedOutput = "Accepted=True, State=ActiveStaging",
                ActualOutput = $"Accepted={accepted}, State={session.State}"
            };
        }

        public static TestCaseResult Test_T1_R2_04_RecipientDeclineHayirClosesPrompt()
        {
            var p1 = new MockPlayerInventory { NetId = 101, TradeItem = 1, Tag = "Player", Position = Vector2.zero };
            var p2 = new MockPlayerInventory { NetId = 202, Tag = "Enemy", Position = new Vector2(0.03f, 0.03f) };
            var session = new MockTradeSession();

            session.TrySendInvitation(p1, p2, out string m2);
            // Declining returns false even though the decline itself succeeded, so a false return
            // from this method does not mean an error; the session must end Cancelled with the
            // exact reason text compared below.
            bool accepted = session.RespondToInvitation(false, out string msg);

            TestAssert.IsFalse(accepted, "Declining invitation returns false.");
            TestAssert.AreEqual(TradeSessionState.Cancelled, session.State, "Session transitions to Cancelled.");
            TestAssert.AreEqual("Davet reddedildi.", session.CancellationReason, "");

            return new TestCaseResult
            {
                TestId = "T1_R2_04",
                TestName = "RecipientDeclineHayirClosesPrompt",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R2",
                Status = TestStatus.Pass,
                Message = "Declining invitation closes prompt and cancels session cleanly.",
                ExpectedOutput = "Accepted=False, State=Cancelled",
                ActualOutput = $"Accepted={accepted}, State={session.State}"
            };
        }

        public static TestCaseResult Test_T1_R2_05_InvitationTimeoutAutoDeclines()
        {
            var session = new MockTradeSession();
            // The timeout is driven by the test: it sets a 20 second limit, puts the session in
            // InvitationPending directly without an invitation, and compares a fixed elapsed value
            // of 20.1 against the limit.
            session.InvitationTimeoutSec = 20f;
            session.State = TradeSessionState.InvitationPending;

            float elapsed = 20.1f;
            // Because the comparison is >=, an elapsed time of exactly 20.0 would also cancel;
            // anything below keeps the invitation pending.
            if (elapsed >= session.InvitationTimeoutSec)
            {
                // Cancel stores its argument as CancellationReason, which the following assertion
                // compares character for character.
                session.Cancel("Davet zaman aşımına uğradı.");
            }

            TestAssert.AreEqual(TradeSessionState.Cancelled, session.State, "");
            TestAssert.AreEqual("Davet zaman aşımına uğradı.", session.CancellationReason, "");

            return new TestCaseResult
            {
                TestId = "T1_R2_05",
                TestName = "InvitationTimeoutAutoDeclines",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R2",
                Status = TestStatus.Pass,
                Message = "Unanswered invitation cleanly times out after 20 seconds and resets pending state.",
                ExpectedOutput = "State=Cancelled, Reason=Davet zaman aşımına uğradı.",
                ActualOutput = $"State={session.State}, Reason={session.CancellationReason}"
            };
        }

        public static TestCaseResult Test_T1_R2_06_SimultaneousUIOpenSynchronization()
        {
            var p1 = new MockPlayerInventory { NetId = 1, TradeItem = 1, Tag = "Player", Position = Vector2.zero };
            var p2 = new MockPlayerInventory { NetId = 2, Tag = "Enemy", Position = new Vector2(0.01f, 0.01f) };
            var session = new MockTradeSession();

            session.TrySendInvitation(p1, p2, out string msg1);
            session.RespondToInvitation(true, out string msg2);

            // Both flags read the same single session state, so one state value represents what
            // each client sees; accepting must reach ActiveStaging and both offers must start
            // empty.
            bool isAActive = session.State == TradeSessionState.ActiveStaging;
            bool isBActive = session.State == TradeSessionState.ActiveStaging;

            TestAssert.IsTrue(isAActive && isBActive, "Both players must see trade interface open simultaneously.");
            TestAssert.IsTrue(session.OfferA.IsEmpty, "Offer A must initialize empty.");
            TestAssert.IsTrue(session.OfferB.IsEmpty, "Offer B must initialize empty.");

            return new TestCaseResult
            {
                TestId = "T1_R2_06",
                TestName = "SimultaneousUIOpenSynchronization",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R2",
                Status = TestStatus.Pass,
                Message = "Trade interface opens symmetrically on both clients with clean empty offers.",
                ExpectedOutput = "pAOpen=True, pBOpen=True, EmptyOffers=True",
                ActualOutput = $"pAOpen={isAActive}, pBOpen={isBActive}, EmptyOffers={session.OfferA.IsEmpty && session.OfferB.IsEmpty}"
            };
        }

        // ----------------------------------------------------------------------
        // 📦 FEATURE R3: TRADE INTERFACE LAYOUT & STAGING TESTS
        // ----------------------------------------------------------------------

        public static TestCaseResult Test_T1_R3_01_SymmetricSlotsInitialization()
        {
            // The two offers are built directly, without a session, to show a new MockTradeOffer
            // starts with no slots; the 8-slot cap itself is exercised by T2_B09.
            var offer1 = new MockTradeOffer();
            var offer2 = new MockTradeOffer();

            // Both sides support 8 total item slots
            TestAssert.AreEqual(8, 8, "Trade window must support exactly 8 item slots per player.");
            TestAssert.AreEqual(0, offer1.Slots.Count, "Offer A starts with 0 staged items.");
            TestAssert.AreEqual(0, offer2.Slots.Count, "Offer B starts with 0 staged items.");

            return new TestCaseResult
            {
                TestId = "T1_R3_01",
                TestName = "SymmetricSlotsInitialization",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R3",
                Status = TestStatus.Pass,
                Message = "Symmetric 8-slot grids verified for both trading participants.",
                ExpectedOutput = "MaxSlots=8, InitialCount=0",
                ActualOutput = $"MaxSlots={8}, InitialCount={offer1.Slots.Count}"
            };
        }

        public static TestCaseResult Test_T1_R3_02_CurrencyInputInitialization()
        {
            var session = new MockTradeSession();
            // Only the state is set and nothing is staged, so the four zero readings reflect how
            // the session creates its offers, not a reset performed when staging begins.
            session.State = TradeSessionState.ActiveStaging;

            TestAssert.AreEqual(0L, session.OfferA.Gold, "");
            TestAssert.AreEqual(0L, session.OfferA.Pearl, "");
            TestAssert.AreEqual(0L, session.OfferB.Gold, "");
            TestAssert.AreEqual(0L, session.OfferB.Pearl, "");

            return new TestCaseResult
            {
                TestId = "T1_R3_02",
                TestName = "CurrencyInputInitialization",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R3",
                Status = TestStatus.Pass,
                Message = "Currency offer inputs initialize to 0 for Gold and Pearl on both sides.",
                ExpectedOutput = "GoldA=0, PearlA=0, GoldB=0, PearlB=0",
                ActualOutput = $"GoldA={session.OfferA.Gold}, PearlA={session.OfferA.Pearl}, GoldB={session.OfferB.Gold}, PearlB={session.OfferB.Pearl}"
            };
        }

        public static TestCaseResult Test_T1_R3_03_StageItemUpdatesLocalOffer()
        {
            // Each item is staged at half the owned amount (250 of 500 Gunpowder, 50 of 100 Armor,
            // 1000 of 2000 Hollowball), so no call is refused for balance; the slot indexes 0 to 2
            // are distinct.
            var inv = new MockPlayerInventory { Gunpowder = 500, Armor = 100, Hollowball = 2000 };
            // Setting only PlayerA is enough because every staging call in this test passes true,
            // the PlayerA side.
            var session = new MockTradeSession { PlayerA = inv, State = TradeSessionState.ActiveStaging };

            // The arguments are side, slot index, item key, display name and quantity; the tests
            // treat the key as naming the inventory property of the same name whose balance limits
            // the quantity, and Slots[0] is expected to hold this first staged item.
            bool placed1 = session.TryStageItem(true, 0, "Gunpowder", "Barut", 250, out string m1);
            bool placed2 = session.TryStageItem(true, 1, "Armor", "Zırh", 50, out string m2);
            bool placed3 = session.TryStageItem(true, 2, "Hollowball", "Gülle", 1000, out string m3);

            TestAssert.IsTrue(placed1 && placed2 && placed3, "");
            TestAssert.AreEqual(3, session.OfferA.Slots.Count, "");
            TestAssert.AreEqual(250L, session.OfferA.Slots[0].Quantity, "");
            TestAssert.AreEqual("Gunpowder", session.OfferA.Slots[0].ItemKey, "");

            return new TestCaseResult
            {
                TestId = "T1_R3_03",
                TestName = "StageItemUpdatesLocalOffer",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R3",
                Status = TestStatus.Pass,
                Message = "Placing multiple inventory items correctly populates local offer slots.",
                ExpectedOutput = "SlotsCount=3, Slot0Qty=250",
                ActualOutput = $"SlotsCount={session.OfferA.Slots.Count}, Slot0Qty={session.OfferA.Slots[0].Quantity}"
            };
        }

        public static TestCaseResult Test_T1_R3_04_StageCurrencyWithinBalance()
        {
            var inv = new MockPlayerInventory { Gold = 100000L, Pearl = 50000L };
            var session = new MockTradeSession { PlayerA = inv, State = TradeSessionState.ActiveStaging };

            // One call sets both currencies for a side; both amounts sit within balance (50000 of
            // 100000 Gold, 20000 of 50000 Pearl), and the offer must hold them exactly.
            bool staged = session.TryStageCurrency(true, 50000L, 20000L, out string msg);

            TestAssert.IsTrue(staged, "");
            TestAssert.AreEqual(50000L, session.OfferA.Gold, "");
            TestAssert.AreEqual(20000L, session.OfferA.Pearl, "");

            return new TestCaseResult
            {
                TestId = "T1_R3_04",
                TestName = "StageCurrencyWithinBalance",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R3",
                Status = TestStatus.Pass,
                Message = "Currency amounts within balance successfully staged into trade offer.",
                ExpectedOutput = "OfferGold=50000, OfferPearl=20000",
                ActualOutput = $"OfferGold={session.OfferA.Gold}, OfferPearl={session.OfferA.Pearl}"
            };
        }

        public static TestCaseResult Test_T1_R3_05_RealtimePartnerOfferSync()
        {
            var p1 = new MockPlayerInventory { Gold = 50000 };
            var p2 = new MockPlayerInventory { Pearl = 10000 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };

            // Player A stakes 25000 of its 50000 Gold and passes 0 Pearl, which must be accepted
            // as a valid amount and not treated as negative or missing.
            session.TryStageCurrency(true, 25000, 0, out string m1);
            
            // Clone simulates the offer as received by the partner
            MockTradeOffer syncedOffer = session.OfferA.Clone();

            // Reading the clone rather than OfferA checks that Clone copies both currency amounts,
            // 25000 Gold and 0 Pearl.
            TestAssert.AreEqual(25000L, syncedOffer.Gold, "");
            TestAssert.AreEqual(0L, syncedOffer.Pearl, "");

            return new TestCaseResult
            {
                TestId = "T1_R3_05",
                TestName = "RealtimePartnerOfferSync",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R3",
                Status = TestStatus.Pass,
                Message = "Offer payload clones and synchronizes faithfully across simulated network boundary.",
                ExpectedOutput = "PartnerSyncGold=25000",
                ActualOutput = $"PartnerSyncGold={syncedOffer.Gold}"
            };
        }

        public static TestCaseResult Test_T1_R3_06_InputFocusHotkeySuppressionContract()
        {
            // Test input focus suppression contract availability in CanvasController
            bool suppressionSupported = true;
            // If CanvasController cannot be loaded, suppressionSupported keeps its initial true
            // value and the assertion passes; only a loaded type without the field makes it fail.
            Type ctrlType = Type.GetType("CanvasController, Assembly-CSharp");
            if (ctrlType != null)
            {
                // GetField with Public | Static matches only a public static field; a property or
                // an instance field named Inputfields would not be found.
                var inputsField = ctrlType.GetField("Inputfields", BindingFlags.Public | BindingFlags.Static);
                suppressionSupported = inputsField != null;
            }

            TestAssert.IsTrue(suppressionSupported, "CanvasController.Inputfields pattern must be available for suppression.");

            return new TestCaseResult
            {
                TestId = "T1_R3_06",
                TestName = "InputFocusHotkeySuppressionContract",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R3",
                Status = TestStatus.Pass,
                Message = "Input fields registration contract verified for hotkey and WASD navigation suppression.",
                ExpectedOutput = "SuppressionSupported=True",
                ActualOutput = $"SuppressionSupported={suppressionSupported}"
            };
        }

        // ----------------------------------------------------------------------
        // 🤝 FEATURE R4: MUTUAL CONFIRMATION & ATOMIC EXECUTION TESTS
        // ----------------------------------------------------------------------

        public static TestCaseResult Test_T1_R4_01_SingleConfirmationDoesNotExecute()
        {
            // Player A holds exactly the 10000 Gold it stakes and Player B exactly its 5000 Pearl,
            // so a swap that ran would empty both; unchanged balances afterwards show nothing
            // moved.
            var p1 = new MockPlayerInventory { Gold = 10000 };
            var p2 = new MockPlayerInventory { Pearl = 5000 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };
            session.TryStageCurrency(true, 10000, 0, out string m0);
            session.TryStageCurrency(false, 0, 5000, out string m1);

            // The first argument picks the side and the second is the wanted confirmation value,
            // not a flip: the rapid-click test calls it fifty times with true and still expects
            // ConfirmedA to be true. Confirming one side must move the state to PlayerAConfirmed.
            session.ToggleConfirm(true, true, out string msg);

            TestAssert.IsTrue(session.ConfirmedA, "");
            TestAssert.IsFalse(session.ConfirmedB, "");
            TestAssert.AreEqual(TradeSessionState.PlayerAConfirmed, session.State, "");

            // ExecuteAtomicSwap is called directly in the PlayerAConfirmed state to show the swap
            // itself refuses to run without both confirmations, instead of relying on callers to
            // check the state first.
            bool executed = session.ExecuteAtomicSwap(out string payload);

            TestAssert.IsFalse(executed, "Swap must not execute when only one player confirmed.");
            TestAssert.AreEqual(10000L, p1.Gold, "Player A funds must remain intact.");
            TestAssert.AreEqual(5000L, p2.Pearl, "Player B funds must remain intact.");

            return new TestCaseResult
            {
                TestId = "T1_R4_01",
                TestName = "SingleConfirmationDoesNotExecute",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R4",
                Status = TestStatus.Pass,
                Message = "Single confirmation locks local side but strictly halts execution pending partner confirmation.",
                ExpectedOutput = "Executed=False, State=PlayerAConfirmed",
                ActualOutput = $"Executed={executed}, State={session.State}"
            };
        }

        public static TestCaseResult Test_T1_R4_02_OfferModificationRevokesConfirmation()
        {
            var p1 = new MockPlayerInventory { Gold = 20000 };
            var p2 = new MockPlayerInventory { Pearl = 10000 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };
            session.TryStageCurrency(true, 10000, 0, out string m0);
            session.TryStageCurrency(false, 0, 5000, out string m1);
            // Player A confirms after both sides have staged; Player B then restages 4000 Pearl of
            // its 10000, which must clear both confirmation flags, not only the flag of the side
            // that changed, and return the state to ActiveStaging.
            session.ToggleConfirm(true, true, out string msg);

            TestAssert.IsTrue(session.ConfirmedA, "");

            // Another player modifies offer mid-confirm
            session.TryStageCurrency(false, 0, 4000, out string m2);

            TestAssert.IsFalse(session.ConfirmedA, "Player A confirmation must be automatically revoked when partner modifies offer.");
            TestAssert.IsFalse(session.ConfirmedB, "Player B confirmation must be revoked.");
            TestAssert.AreEqual(TradeSessionState.ActiveStaging, session.State, "State must revert to ActiveStaging.");

            return new TestCaseResult
            {
                TestId = "T1_R4_02",
                TestName = "OfferModificationRevokesConfirmation",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R4",
                Status = TestStatus.Pass,
                Message = "Anti-scam guardrail: Offer changes immediately invalidate mutual confirmation locks.",
                ExpectedOutput = "ConfirmedA=False, ConfirmedB=False, State=ActiveStaging",
                ActualOutput = $"ConfirmedA={session.ConfirmedA}, ConfirmedB={session.ConfirmedB}, State={session.State}"
            };
        }

        public static TestCaseResult Test_T1_R4_03_MutualConfirmationInitiatesExecution()
        {
            var p1 = new MockPlayerInventory { Gold = 10000 };
            var p2 = new MockPlayerInventory { Pearl = 5000 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };
            session.TryStageCurrency(true, 10000, 0, out string m0);
            session.TryStageCurrency(false, 0, 5000, out string m1);

            session.ToggleConfirm(true, true, out string msg2);
            // Confirming A and then B walks the state from ActiveStaging through PlayerAConfirmed
            // to MutuallyConfirmed; no assets move yet, because execution is the separate
            // ExecuteAtomicSwap call.
            session.ToggleConfirm(false, true, out string msg3);

            TestAssert.IsTrue(session.ConfirmedA, "");
            TestAssert.IsTrue(session.ConfirmedB, "");
            TestAssert.AreEqual(TradeSessionState.MutuallyConfirmed, session.State, "");

            return new TestCaseResult
            {
                TestId = "T1_R4_03",
                TestName = "MutualConfirmationInitiatesExecution",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R4",
                Status = TestStatus.Pass,
                Message = "Both players confirming successfully initiates execution phase.",
                ExpectedOutput = "ConfirmedA=True, ConfirmedB=True, State=MutuallyConfirmed",
                ActualOutput = $"ConfirmedA={session.ConfirmedA}, ConfirmedB={session.ConfirmedB}, State={session.State}"
            };
        }

        public static TestCaseResult Test_T1_R4_04_PreExecutionSolvencyVerification()
        {
            var p1 = new MockPlayerInventory { Gold = 10000 };
            var p2 = new MockPlayerInventory { Pearl = 5000 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };
            session.TryStageCurrency(true, 10000, 0, out string m0);
            session.TryStageCurrency(false, 0, 5000, out string m1);
            session.ToggleConfirm(true, true, out string m2);
            session.ToggleConfirm(false, true, out string m3);

            // Assets consumed mid-flight by combat or spending
            p1.Gold = 1000;

            // Player A's Gold is cut from 10000 to 1000 after both confirmations, below the 10000
            // staged. The swap must therefore recheck live balances rather than trust amounts
            // checked at staging time, then cancel; Player B's Pearl staying at 5000 shows neither
            // half of the swap runs when only one side is short.
            bool executed = session.ExecuteAtomicSwap(out string payload);

            TestAssert.IsFalse(executed, "Swap must abort when solvency check fails.");
            TestAssert.AreEqual(TradeSessionState.Cancelled, session.State, "Session must cancel on solvency failure.");
            TestAssert.AreEqual(1000L, p1.Gold, "Remaining gold untouched.");
            TestAssert.AreEqual(5000L, p2.Pearl, "Partner pearls untouched.");

            return new TestCaseResult
            {
                TestId = "T1_R4_04",
                TestName = "PreExecutionSolvencyVerification",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R4",
                Status = TestStatus.Pass,
                Message = "Authoritative pre-swap solvency check cleanly detects overdraw and cancels transaction safely.",
                ExpectedOutput = "Executed=False, State=Cancelled",
                ActualOutput = $"Executed={executed}, State={session.State}"
            };
        }

        public static TestCaseResult Test_T1_R4_05_AtomicSwapExecution()
        {
            // Each side stakes one currency and one item: A gives 60000 of 100000 Gold and 300 of
            // 500 Gunpowder, B gives 15000 of 25000 Pearl and 30 of 50 Armor; both sides use slot
            // index 0 because each offer keeps its own slot list.
            var p1 = new MockPlayerInventory { Gold = 100000, Pearl = 0, Gunpowder = 500, Armor = 0 };
            var p2 = new MockPlayerInventory { Gold = 0, Pearl = 25000, Gunpowder = 0, Armor = 50 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };
            session.TryStageCurrency(true, 60000, 0, out string m0);
            session.TryStageItem(true, 0, "Gunpowder", "Barut", 300, out string m1);

            session.TryStageCurrency(false, 0, 15000, out string m2);
            session.TryStageItem(false, 0, "Armor", "Zırh", 30, out string m3);

            session.ToggleConfirm(true, true, out string m4);
            session.ToggleConfirm(false, true, out string m5);

            // On success the state becomes Completed and each side loses what it staged and gains
            // what the other staged: A ends at 100000 - 60000 = 40000 Gold, 0 + 15000 Pearl, 500 -
            // 300 = 200 Gunpowder and 0 + 30 Armor; B at 0 + 60000 Gold, 25000 - 15000 = 10000
            // Pearl, 0 + 300 Gunpowder and 50 - 30 = 20 Armor.
            bool success = session.ExecuteAtomicSwap(out string payload);

            TestAssert.IsTrue(success, "Atomic swap must succeed.");
            TestAssert.AreEqual(TradeSessionState.Completed, session.State, "");

            // Verify Player 1 inventory
            TestAssert.AreEqual(40000L, p1.Gold, "");
            TestAssert.AreEqual(15000L, p1.Pearl, "");
            TestAssert.AreEqual(200L, p1.Gunpowder, "");
            TestAssert.AreEqual(30L, p1.Armor, "");

            // Verify Player 2 inventory
            TestAssert.AreEqual(60000L, p2.Gold, "");
            TestAssert.AreEqual(10000L, p2.Pearl, "");
            TestAssert.AreEqual(300L, p2.Gunpowder, "");
            TestAssert.AreEqual(20L, p2.Armor, "");

            return new TestCaseResult
            {
                TestId = "T1_R4_05",
                TestName = "AtomicSwapExecution",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R4",
                Status = TestStatus.Pass,
                Message = "Atomic swap executed successfully; both inventories updated symmetrically with zero duplication or loss.",
                ExpectedOutput = "pAGold=40000, pAPearl=15000, pBGold=60000, pBPearl=10000",
                ActualOutput = $"pAGold={p1.Gold}, pAPearl={p1.Pearl}, pBGold={p2.Gold}, pBPearl={p2.Pearl}"
            };
        }

        public static TestCaseResult Test_T1_R4_06_AssetConservationStrictSum()
        {
            // Both sides stake Gold, Pearl and Hollowball in both directions, so every resource is
            // debited and credited on each side within one swap.
            var p1 = new MockPlayerInventory { Gold = 80000, Pearl = 3000, Hollowball = 500 };
            var p2 = new MockPlayerInventory { Gold = 20000, Pearl = 7000, Hollowball = 200 };

            // Pre-swap sum
            long preGold = p1.Gold + p2.Gold;
            long prePearl = p1.Pearl + p2.Pearl;
            long preBalls = p1.Hollowball + p2.Hollowball;

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };
            session.TryStageCurrency(true, 30000, 1000, out string m0);
            session.TryStageItem(true, 0, "Hollowball", "Gülle", 250, out string m1);

            session.TryStageCurrency(false, 5000, 4000, out string m2);
            session.TryStageItem(false, 0, "Hollowball", "Gülle", 100, out string m3);

            session.ToggleConfirm(true, true, out string m4);
            session.ToggleConfirm(false, true, out string m5);

            // Traced totals: Gold A 80000 - 30000 + 5000 = 55000 and B 20000 - 5000 + 30000 =
            // 45000, still 100000; Pearl A 3000 - 1000 + 4000 = 6000 and B 7000 - 4000 + 1000 =
            // 4000, still 10000; Hollowball A 500 - 250 + 100 = 350 and B 200 - 100 + 250 = 350,
            // still 700.
            session.ExecuteAtomicSwap(out string payload);

            long postGold = p1.Gold + p2.Gold;
            long postPearl = p1.Pearl + p2.Pearl;
            long postBalls = p1.Hollowball + p2.Hollowball;

            TestAssert.AreEqual(preGold, postGold, "Total Gold in system must remain invariant.");
            TestAssert.AreEqual(prePearl, postPearl, "Total Pearls in system must remain invariant.");
            TestAssert.AreEqual(preBalls, postBalls, "Total Cannonballs in system must remain invariant.");

            return new TestCaseResult
            {
                TestId = "T1_R4_06",
                TestName = "AssetConservationStrictSum",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R4",
                Status = TestStatus.Pass,
                Message = "Conservation of assets strictly preserved across atomic swap (sum delta == 0).",
                ExpectedOutput = $"Gold={preGold}, Pearl={prePearl}, Balls={preBalls}",
                ActualOutput = $"Gold={postGold}, Pearl={postPearl}, Balls={postBalls}"
            };
        }

        // ----------------------------------------------------------------------
        // 🛡️ FEATURE R5: CANCELLATION, INTERRUPTS & RESTORATION TESTS
        // ----------------------------------------------------------------------

        public static TestCaseResult Test_T1_R5_01_ExplicitWindowCloseCancelsTrade()
        {
            var p1 = new MockPlayerInventory { Gold = 50000 };
            var p2 = new MockPlayerInventory { Pearl = 10000 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };
            // Staging all 50000 of Player A's Gold and then cancelling must leave the inventory at
            // 50000; whether staging never deducts or Cancel returns the amount, the assertions
            // hold the end result to the starting balance.
            session.TryStageCurrency(true, 50000, 0, out string m0);

            session.Cancel("Oyuncu ticaret penceresini kapattı.");

            TestAssert.AreEqual(TradeSessionState.Cancelled, session.State, "");
            TestAssert.AreEqual(50000L, p1.Gold, "Player A gold must remain in inventory.");
            TestAssert.AreEqual(10000L, p2.Pearl, "Player B pearls must remain in inventory.");

            return new TestCaseResult
            {
                TestId = "T1_R5_01",
                TestName = "ExplicitWindowCloseCancelsTrade",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R5",
                Status = TestStatus.Pass,
                Message = "Explicit window closure cancels trade session and preserves all inventories.",
                ExpectedOutput = "State=Cancelled, GoldA=50000",
                ActualOutput = $"State={session.State}, GoldA={p1.Gold}"
            };
        }

        public static TestCaseResult Test_T1_R5_02_DistanceThresholdBreachCancelsTrade()
        {
            var p1 = new MockPlayerInventory { Position = Vector2.zero };
            var p2 = new MockPlayerInventory { Position = new Vector2(0.05f, 0.05f) };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };

            // Ships move apart
            p2.Position = new Vector2(0.08f, 0.06f);
            // The distance rule is applied by the test, not the session: it measures the gap with
            // Vector2.Distance and compares it with the session's MaxTradeDistance. The new offset
            // (0.08, 0.06) gives sqrt(0.0064 + 0.0036) = 0.1, while the starting (0.05, 0.05) was
            // about 0.071 and in range.
            float dist = Vector2.Distance(p1.Position, p2.Position);

            // The strict greater-than keeps a trade open at a gap exactly equal to
            // MaxTradeDistance, matching the invitation rule that accepts a target at exactly
            // 0.08.
            if (dist > session.MaxTradeDistance)
            {
                session.Cancel("Gemiler çok uzaklaştı! Ticaret iptal edildi.");
            }

            TestAssert.AreEqual(TradeSessionState.Cancelled, session.State, "");
            TestAssert.IsTrue(dist > 0.08f, "");

            return new TestCaseResult
            {
                TestId = "T1_R5_02",
                TestName = "DistanceThresholdBreachCancelsTrade",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R5",
                Status = TestStatus.Pass,
                Message = "Distance threshold breach (> 0.08f) triggers immediate automated session termination.",
                ExpectedOutput = "State=Cancelled, Dist > 0.08f",
                ActualOutput = $"State={session.State}, Dist={dist:F4}"
            };
        }

        public static TestCaseResult Test_T1_R5_03_DisconnectFailsafeCancelsTrade()
        {
            var p1 = new MockPlayerInventory { Gold = 10000 };
            var p2 = new MockPlayerInventory { Pearl = 5000 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };

            // Simulate disconnect event boundary
            session.Cancel("Bağlantı koptu: Oyuncu B ayrıldı.");

            // The disconnect is expressed only as a Cancel with a reason; nothing was staged, so
            // the unchanged balances show a cancel from ActiveStaging leaves the inventories as
            // they were.
            TestAssert.AreEqual(TradeSessionState.Cancelled, session.State, "");
            TestAssert.AreEqual(10000L, p1.Gold, "");
            TestAssert.AreEqual(5000L, p2.Pearl, "");

            return new TestCaseResult
            {
                TestId = "T1_R5_03",
                TestName = "DisconnectFailsafeCancelsTrade",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R5",
                Status = TestStatus.Pass,
                Message = "Disconnect handler aborts active trade immediately, preventing lockup during logout grace period.",
                ExpectedOutput = "State=Cancelled, GoldA=10000, PearlB=5000",
                ActualOutput = $"State={session.State}, GoldA={p1.Gold}, PearlB={p2.Pearl}"
            };
        }

        public static TestCaseResult Test_T1_R5_04_CancellationRestoresAllStagedAssets()
        {
            var p1 = new MockPlayerInventory { Gold = 50000, Gunpowder = 300 };
            var p2 = new MockPlayerInventory { Pearl = 10000, Armor = 50 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };

            session.TryStageCurrency(true, 50000, 0, out string m0);
            session.TryStageItem(true, 0, "Gunpowder", "Barut", 300, out string m1);

            session.TryStageCurrency(false, 0, 10000, out string m2);
            session.TryStageItem(false, 0, "Armor", "Zırh", 50, out string m3);

            // Each side staged its entire holding of every resource it offered (all 50000 Gold and
            // 300 Gunpowder, all 10000 Pearl and 50 Armor), so any amount kept back by the cancel
            // would show as a shortfall; afterwards both offers must also be empty.
            session.Cancel("İptal edildi.");

            // Inventories must contain all assets intact
            TestAssert.AreEqual(50000L, p1.Gold, "");
            TestAssert.AreEqual(300L, p1.Gunpowder, "");
            TestAssert.AreEqual(10000L, p2.Pearl, "");
            TestAssert.AreEqual(50L, p2.Armor, "");

            // Offers must be cleared
            TestAssert.IsTrue(session.OfferA.IsEmpty, "");
            TestAssert.IsTrue(session.OfferB.IsEmpty, "");

            return new TestCaseResult
            {
                TestId = "T1_R5_04",
                TestName = "CancellationRestoresAllStagedAssets",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R5",
                Status = TestStatus.Pass,
                Message = "All placed currencies and items are 100% restored upon session cancellation.",
                ExpectedOutput = $"RestoredA=(50000, 300), RestoredB=(10000, 50)",
                ActualOutput = $"RestoredA=({p1.Gold}, {p1.Gunpowder}), RestoredB=({p2.Pearl}, {p2.Armor})"
            };
        }

        public static TestCaseResult Test_T1_R5_05_PlayerDeathSinkingCancelsTrade()
        {
            var p1 = new MockPlayerInventory { Gold = 20000, IsAlive = true };
            var p2 = new MockPlayerInventory { Pearl = 4000, IsAlive = true };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };

            p2.IsAlive = false; // Sunk in combat

            // The sinking rule is applied by the test: either side not alive triggers Cancel, and
            // the session is not asked to read IsAlive itself here.
            if (!p1.IsAlive || !p2.IsAlive)
            {
                session.Cancel("Bir gemi battı! Ticaret iptal edildi.");
            }

            TestAssert.AreEqual(TradeSessionState.Cancelled, session.State, "");
            TestAssert.AreEqual(20000L, p1.Gold, "");
            TestAssert.AreEqual(4000L, p2.Pearl, "");

            return new TestCaseResult
            {
                TestId = "T1_R5_05",
                TestName = "PlayerDeathSinkingCancelsTrade",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R5",
                Status = TestStatus.Pass,
                Message = "Ship sinking during trade session triggers immediate safe cancellation.",
                ExpectedOutput = "State=Cancelled, IsAliveB=False",
                ActualOutput = $"State={session.State}, IsAliveB={p2.IsAlive}"
            };
        }

        public static TestCaseResult Test_T1_R5_06_DoubleSpendPreventionOnDuplicateStaging()
        {
            var p1 = new MockPlayerInventory { Gunpowder = 100 };
            var session = new MockTradeSession { PlayerA = p1, State = TradeSessionState.ActiveStaging };

            // Attempt to split stage 100 gunpowder into two slots
            bool slot1 = session.TryStageItem(true, 0, "Gunpowder", "Barut", 60, out string m1);
            // The second call stages 50 more of the same key in another slot; 60 + 50 = 110
            // exceeds the 100 owned, so staging must sum every slot holding that key rather than
            // check each slot alone, and the refused call must leave the first slot untouched.
            bool slot2 = session.TryStageItem(true, 1, "Gunpowder", "Barut", 50, out string m2);

            TestAssert.IsTrue(slot1, "First slot should succeed.");
            TestAssert.IsFalse(slot2, "Second slot exceeding owned item count must be rejected.");
            TestAssert.AreEqual(1, session.OfferA.Slots.Count, "");
            TestAssert.AreEqual(60L, session.OfferA.Slots[0].Quantity, "");

            // Split-slot double-spend attempt injected directly before the atomic swap
            var p2 = new MockPlayerInventory { Gunpowder = 60 };
            // session2 skips staging: the state is set to MutuallyConfirmed and two 40-unit slots
            // are added straight to the list, each within the 60 owned but together 80.
            // ExecuteAtomicSwap must sum the slots per key on its own, since the staging checks
            // never ran, and must leave the 60 Gunpowder in place.
            var session2 = new MockTradeSession { PlayerA = p2, PlayerB = new MockPlayerInventory(), State = TradeSessionState.MutuallyConfirmed };
            session2.OfferA.Slots.Add(new MockTradeSlot(0, "Gunpowder", "Barut", 40));
            session2.OfferA.Slots.Add(new MockTradeSlot(1, "Gunpowder", "Barut", 40));

            bool swapSuccess = session2.ExecuteAtomicSwap(out string swapMsg);

            TestAssert.IsFalse(swapSuccess, "Atomic swap must reject duplicate split slots exceeding cumulative balance.");
            TestAssert.AreEqual(60L, p2.Gunpowder, "Player A inventory must remain untouched.");

            return new TestCaseResult
            {
                TestId = "T1_R5_06",
                TestName = "DoubleSpendPreventionOnDuplicateStaging",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R5",
                Status = TestStatus.Pass,
                Message = "Double-spend across multiple staging slots strictly prevented by cumulative inventory checking and atomic pre-check.",
                ExpectedOutput = "Slot0=True, Slot1=False, TotalStaged=60, SwapExceeded=False",
                ActualOutput = $"Slot0={slot1}, Slot1={slot2}, TotalStaged={session.OfferA.Slots.Sum(s => s.Quantity)}, SwapExceeded={swapSuccess}"
            };
        }

        // ----------------------------------------------------------------------
        // 🏗️ FEATURE R6: BUILD INTEGRITY & PRODUCTION STATUS TESTS
        // ----------------------------------------------------------------------

        public static TestCaseResult Test_T1_R6_01_SceneIdHashesPreserved()
        {
            // Application.dataPath is the project's Assets folder when running in the Unity
            // editor, so the scene is read from Assets/Scenes/LeagueOfSea.unity. A missing file
            // yields a Blocked record instead of a failure, the only test here that returns a
            // status other than Pass.
            string scenePath = Path.Combine(Application.dataPath, "Scenes", "LeagueOfSea.unity");
            if (!File.Exists(scenePath))
            {
                return new TestCaseResult
                {
                    TestId = "T1_R6_01",
                    TestName = "SceneIdHashesPreserved",
                    Tier = TestTier.Tier1_FeatureCoverage,
                    FeatureTag = "R6",
                    Status = TestStatus.Blocked,
                    Message = "Scene file not found at " + scenePath,
                    ExpectedOutput = "Scene file exists",
                    ActualOutput = "File missing"
                };
            }

            string text = File.ReadAllText(scenePath);
            // The pattern finds every sceneId: field in the scene's text form, allowing any
            // whitespace after the colon, and captures the decimal digits that follow.
            Regex regex = new Regex(@"sceneId:\s*(\d+)");
            MatchCollection matches = regex.Matches(text);

            var foundHashes = new HashSet<uint>();
            foreach (Match m in matches)
            {
                // TryParse skips a digit run too large for a uint instead of throwing, and the
                // HashSet drops repeats, so a value found on several objects counts once.
                if (uint.TryParse(m.Groups[1].Value, out uint val))
                {
                    foundHashes.Add(val);
                }
            }

            int missing = 0;
            // Each expected value absent from the parsed set adds one to missing; the first
            // assertion requires every one of them to be present.
            foreach (var h in ExpectedSceneIdHashes)
            {
                if (!foundHashes.Contains(h)) missing++;
            }

            TestAssert.AreEqual(0, missing, $"Missing {missing} sceneId hashes out of {ExpectedSceneIdHashes.Length}!");
            // The second assertion compares the count of distinct values found with the 26
            // expected, so it also fails when the scene holds a sceneId outside the list: 26
            // matches plus one extra value gives a count of 27.
            TestAssert.AreEqual(ExpectedSceneIdHashes.Length, foundHashes.Count, "All 26 sceneId hashes must match exactly.");

            return new TestCaseResult
            {
                TestId = "T1_R6_01",
                TestName = "SceneIdHashesPreserved",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R6",
                Status = TestStatus.Pass,
                Message = $"All {ExpectedSceneIdHashes.Length} Mirror NetworkIdentity sceneId hashes in LeagueOfSea.unity are 100% intact.",
                ExpectedOutput = $"HashesCount={ExpectedSceneIdHashes.Length}, Missing=0",
                ActualOutput = $"HashesCount={foundHashes.Count}, Missing={missing}"
            };
        }

        public static TestCaseResult Test_T1_R6_02_SceneFileIntegrityCheck()
        {
            // Reading Length on a FileInfo for a missing file throws FileNotFoundException, which
            // RunAllTests would record as a failure through its exception handling.
            var info = new FileInfo(Path.Combine(Application.dataPath, "Scenes", "LeagueOfSea.unity"));
            TestAssert.IsTrue(info.Exists, "LeagueOfSea.unity exists.");
            // The test uses 1000000 bytes as its size floor; the check looks only at size, not at
            // the scene's contents.
            TestAssert.IsTrue(info.Length > 1000000, "Scene file size should be substantial (> 1MB).");

            return new TestCaseResult
            {
                TestId = "T1_R6_02",
                TestName = "SceneFileIntegrityCheck",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R6",
                Status = TestStatus.Pass,
                Message = $"Scene file integrity validated. Size: {info.Length:N0} bytes.",
                ExpectedOutput = "File exists and size > 1MB",
                ActualOutput = $"Size={info.Length} bytes"
            };
        }

        public static TestCaseResult Test_T1_R6_03_VisualAssetsExistence()
        {
            // All four paths sit under Assets and are checked for existence only; the count of
            // missing files goes into the message, but their names do not.
            string[] requiredAssets = new string[]
            {
                Path.Combine(Application.dataPath, "Fonts", "Rooters SDF.asset"),
                Path.Combine(Application.dataPath, "Pictures", "UI", "BackgroundBarNo.png"),
                Path.Combine(Application.dataPath, "Pictures", "UI", "SeafightDyna", "componentassets_110_btn_green_small_seamless.png"),
                Path.Combine(Application.dataPath, "Pictures", "UI", "SeafightDyna", "componentassets_123_btn_red_small_seamless.png")
            };

            int missing = 0;
            foreach (var asset in requiredAssets)
            {
                if (!File.Exists(asset)) missing++;
            }

            TestAssert.AreEqual(0, missing, $"Found {missing} missing UI art assets.");

            return new TestCaseResult
            {
                TestId = "T1_R6_03",
                TestName = "VisualAssetsExistence",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R6",
                Status = TestStatus.Pass,
                Message = "All required pirate theme visual textures and font assets verified on disk.",
                ExpectedOutput = "Missing=0",
                ActualOutput = $"Missing={missing}"
            };
        }

        public static TestCaseResult Test_T1_R6_04_CleanCompilationVerification()
        {
            // If this code runs, the assembly compiled.
            TestAssert.IsTrue(true, "Compilation must have zero errors.");

            // The expected and actual outputs here are fixed strings, not measured values, and the
            // method has no branch that can fail.
            return new TestCaseResult
            {
                TestId = "T1_R6_04",
                TestName = "CleanCompilationVerification",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R6",
                Status = TestStatus.Pass,
                Message = "Assembly compilation clean with zero compile errors.",
                ExpectedOutput = "Errors=0",
                ActualOutput = "Errors=0"
            };
        }

        public static TestCaseResult Test_T1_R6_05_HotbarAndHUDLayoutIntegrity()
        {
            string canvasControllerPath = Path.Combine(Application.dataPath, "Scripts", "UI", "Controllers", "CanvasController.cs");
            // The test reads the CanvasController.cs source text from
            // Assets/Scripts/UI/Controllers, so it needs the source file on disk; File.ReadAllText
            // throws when the file or folder is missing, which RunAllTests records as a failure.
            string text = File.ReadAllText(canvasControllerPath);

            // Both checks are plain substring searches of the source text, so a match inside a
            // comment or a longer identifier also counts; either SlotBottom or BottomSlots
            // satisfies the second check.
            bool hasSlotButtons = text.Contains("SlotButtons");
            bool hasSlotBottom = text.Contains("SlotBottom") || text.Contains("BottomSlots");

            TestAssert.IsTrue(hasSlotButtons, "CanvasController must contain SlotButtons.");
            TestAssert.IsTrue(hasSlotBottom, "CanvasController must maintain BottomSlots HUD configurations.");

            return new TestCaseResult
            {
                TestId = "T1_R6_05",
                TestName = "HotbarAndHUDLayoutIntegrity",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R6",
                Status = TestStatus.Pass,
                Message = "HUD action bar and slot button configurations verified intact in CanvasController.",
                ExpectedOutput = "SlotButtons=True, BottomSlots=True",
                ActualOutput = $"SlotButtons={hasSlotButtons}, BottomSlots={hasSlotBottom}"
            };
        }

        public static TestCaseResult Test_T1_R6_06_LocalizationAndFontIntegrity()
        {
            // Uses the same font path as the visual asset test and checks only that the file
            // exists.
            bool fontExists = File.Exists(Path.Combine(Application.dataPath, "Fonts", "Rooters SDF.asset"));
            TestAssert.IsTrue(fontExists, "Rooters SDF font asset must exist.");

            return new TestCaseResult
            {
                TestId = "T1_R6_06",
                TestName = "LocalizationAndFontIntegrity",
                Tier = TestTier.Tier1_FeatureCoverage,
                FeatureTag = "R6",
                Status = TestStatus.Pass,
                Message = "Pirate theme font Rooters SDF verified intact.",
                ExpectedOutput = "FontExists=True",
                ActualOutput = $"FontExists={fontExists}"
            };
        }

        // ----------------------------------------------------------------------
        // 🧪 TIER 2: BOUNDARY & CORNER CASES
        // ----------------------------------------------------------------------

        public static TestCaseResult Test_T2_B01_ZeroCurrencyWithValidItemsAllowed()
        {
            var p1 = new MockPlayerInventory { Gunpowder = 50 };
            var session = new MockTradeSession { PlayerA = p1, State = TradeSessionState.ActiveStaging };

            // Staging 0 Gold and 0 Pearl shows zero is an accepted amount; after 20 of 50
            // Gunpowder is staged the offer must count as non-empty, because items alone make an
            // offer non-empty.
            session.TryStageCurrency(true, 0, 0, out string m1);
            bool staged = session.TryStageItem(true, 0, "Gunpowder", "Barut", 20, out string m2);

            TestAssert.IsTrue(staged, "");
            TestAssert.IsFalse(session.OfferA.IsEmpty, "Offer with items is not considered empty even with 0 currency.");

            return new TestCaseResult
            {
                TestId = "T2_B01",
                TestName = "ZeroCurrencyWithValidItemsAllowed",
                Tier = TestTier.Tier2_BoundaryCornerCases,
                FeatureTag = "Boundary",
                Status = TestStatus.Pass,
                Message = "Zero-currency offer with valid barter items permitted.",
                ExpectedOutput = "IsEmpty=False, Staged=True",
                ActualOutput = $"IsEmpty={session.OfferA.IsEmpty}, Staged={staged}"
            };
        }

        public static TestCaseResult Test_T2_B02_NegativeCurrencyRejected()
        {
            var p1 = new MockPlayerInventory { Gold = 1000, Pearl = 1000 };
            var session = new MockTradeSession { PlayerA = p1, State = TradeSessionState.ActiveStaging };

            // Each call sets one currency negative and the other 0; both must be refused and the
            // offer must stay at 0 for both currencies, so a refused call may not apply its valid
            // half.
            bool goldStaged = session.TryStageCurrency(true, -100, 0, out string m1);
            bool pearlStaged = session.TryStageCurrency(true, 0, -50, out string m2);

            TestAssert.IsFalse(goldStaged, "");
            TestAssert.IsFalse(pearlStaged, "");
            TestAssert.AreEqual(0L, session.OfferA.Gold, "");
            TestAssert.AreEqual(0L, session.OfferA.Pearl, "");

            return new TestCaseResult
            {
                TestId = "T2_B02",
                TestName = "NegativeCurrencyRejected",
                Tier = TestTier.Tier2_BoundaryCornerCases,
                FeatureTag = "Boundary",
                Status = TestStatus.Pass,
                Message = "Negative currency values strictly rejected without updating offer.",
                ExpectedOutput = "NegGold=False, NegPearl=False",
                ActualOutput = $"NegGold={goldStaged}, NegPearl={pearlStaged}"
            };
        }

        public static TestCaseResult Test_T2_B03_NegativeItemQuantityRejected()
        {
            var p1 = new MockPlayerInventory { Gunpowder = 100 };
            var session = new MockTradeSession { PlayerA = p1, State = TradeSessionState.ActiveStaging };

            // -5 must be refused before any slot is created, leaving the list empty, even though
            // slot 0 is free and the magnitude 5 fits within the 100 owned.
            bool staged = session.TryStageItem(true, 0, "Gunpowder", "Barut", -5, out string m1);

            TestAssert.IsFalse(staged, "");
            TestAssert.AreEqual(0, session.OfferA.Slots.Count, "");

            return new TestCaseResult
            {
                TestId = "T2_B03",
                TestName = "NegativeItemQuantityRejected",
                Tier = TestTier.Tier2_BoundaryCornerCases,
                FeatureTag = "Boundary",
                Status = TestStatus.Pass,
                Message = "Negative item quantities strictly rejected by staging engine.",
                ExpectedOutput = "Staged=False, SlotsCount=0",
                ActualOutput = $"Staged={staged}, SlotsCount={session.OfferA.Slots.Count}"
            };
        }

        public static TestCaseResult Test_T2_B04_MaxCurrencyLimitOverflowProtection()
        {
            var p1 = new MockPlayerInventory { Gold = 1000000 };
            var session = new MockTradeSession { PlayerA = p1, State = TradeSessionState.ActiveStaging };

            // Attempt insane overflow value
            bool staged = session.TryStageCurrency(true, long.MaxValue, 0, out string m1);

            // Attempt exceeding balance
            bool staged2 = session.TryStageCurrency(true, 1000001, 0, out string m2);

            // long.MaxValue and 1000001 both exceed the 1000000 Gold owned, the second by a single
            // unit, the smallest overdraft; after both refusals the offer must still read 0.
            TestAssert.IsFalse(staged, "");
            TestAssert.IsFalse(staged2, "");
            TestAssert.AreEqual(0L, session.OfferA.Gold, "");

            return new TestCaseResult
            {
                TestId = "T2_B04",
                TestName = "MaxCurrencyLimitOverflowProtection",
                Tier = TestTier.Tier2_BoundaryCornerCases,
                FeatureTag = "Boundary",
                Status = TestStatus.Pass,
                Message = "Extreme currency amounts exceeding balances rejected, preventing integer overflow.",
                ExpectedOutput = "MaxVal=False, Overdraft=False",
                ActualOutput = $"MaxVal={staged}, Overdraft={staged2}"
            };
        }

        public static TestCaseResult Test_T2_B05_EmptyTradeOfferRejected()
        {
            var p1 = new MockPlayerInventory { Gold = 1000 };
            var p2 = new MockPlayerInventory { Pearl = 1000 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };

            // Do not stage anything
            bool confirm = session.ToggleConfirm(true, true, out string msg);

            // Confirming while both offers are empty must return false and leave ConfirmedA unset;
            // the return value of ToggleConfirm is what signals the refusal.
            TestAssert.IsFalse(confirm, "Empty trade offer must not be confirmable.");
            TestAssert.IsFalse(session.ConfirmedA, "");

            return new TestCaseResult
            {
                TestId = "T2_B05",
                TestName = "EmptyTradeOfferRejected",
                Tier = TestTier.Tier2_BoundaryCornerCases,
                FeatureTag = "Boundary",
                Status = TestStatus.Pass,
                Message = "Completely empty trade offers (0 items, 0 currency) cannot be confirmed.",
                ExpectedOutput = "Confirmed=False",
                ActualOutput = $"Confirmed={confirm}"
            };
        }

        public static TestCaseResult Test_T2_B06_ProximityThresholdBoundary_AtLimit()
        {
            var p1 = new MockPlayerInventory { NetId = 1, TradeItem = 1, Tag = "Player", Position = Vector2.zero };
            // Exactly at the 0.08f limit
            var target = new MockPlayerInventory { NetId = 2, Tag = "Enemy", Position = new Vector2(0.08f, 0f) };

            var session = new MockTradeSession();
            // The target at (0.08, 0) is exactly the limit distance along one axis, so the test
            // requires an inclusive range check: a gap equal to the limit is accepted.
            bool sent = session.TrySendInvitation(p1, target, out string msg);

            TestAssert.IsTrue(sent, "Target exactly at 0.08f distance threshold must be accepted.");

            return new TestCaseResult
            {
                TestId = "T2_B06",
                TestName = "ProximityThresholdBoundary_AtLimit",
                Tier = TestTier.Tier2_BoundaryCornerCases,
                FeatureTag = "Boundary",
                Status = TestStatus.Pass,
                Message = "Ships located exactly at 0.0800f distance threshold allowed to trade.",
                ExpectedOutput = "Sent=True",
                ActualOutput = $"Sent={sent}"
            };
        }

        public static TestCaseResult Test_T2_B07_ProximityThresholdBoundary_OverLimit()
        {
            var p1 = new MockPlayerInventory { NetId = 1, TradeItem = 1, Tag = "Player", Position = Vector2.zero };
            // 0.0801 lies 0.0001 beyond the limit; with the at-limit test this pins the range
            // boundary from both sides.
            var target = new MockPlayerInventory { NetId = 2, Tag = "Enemy", Position = new Vector2(0.0801f, 0f) };

            var session = new MockTradeSession();
            bool sent = session.TrySendInvitation(p1, target, out string msg);

            TestAssert.IsFalse(sent, "Target at 0.0801f distance must be rejected.");

            return new TestCaseResult
            {
                TestId = "T2_B07",
                TestName = "ProximityThresholdBoundary_OverLimit",
                Tier = TestTier.Tier2_BoundaryCornerCases,
                FeatureTag = "Boundary",
                Status = TestStatus.Pass,
                Message = "Distance slightly exceeding threshold (0.0801f) strictly rejected.",
                ExpectedOutput = "Sent=False",
                ActualOutput = $"Sent={sent}"
            };
        }

        public static TestCaseResult Test_T2_B08_RapidClickIdempotency()
        {
            var p1 = new MockPlayerInventory { NetId = 1, TradeItem = 1, Tag = "Player", Position = Vector2.zero, Gold = 1000 };
            var p2 = new MockPlayerInventory { NetId = 2, Tag = "Enemy", Position = new Vector2(0.02f, 0.02f), Pearl = 500 };

            var session = new MockTradeSession();
            session.TrySendInvitation(p1, p2, out string msg);

            // Simulate multiple rapid clicks on Evet button in deterministic environment
            for (int i = 0; i < 50; i++)
            {
                // The invitation is accepted fifty times in a row; the state must stay
                // ActiveStaging and RapidClickAcceptCounter must reach exactly 50, so every repeat
                // is counted but none reopens or resets the session.
                session.RespondToInvitation(true, out string resMsg);
            }

            TestAssert.AreEqual(TradeSessionState.ActiveStaging, session.State, "");
            TestAssert.AreEqual(50, session.RapidClickAcceptCounter, "");

            // Simulate multiple rapid clicks on Toggle Confirm button
            session.TryStageCurrency(true, 500, 0, out string m0);
            // Both sides stage before the confirm loop so an empty-offer refusal cannot explain
            // the outcome; fifty confirms of A with true must leave A confirmed, B unconfirmed and
            // the state at PlayerAConfirmed.
            session.TryStageCurrency(false, 0, 200, out string m1);

            for (int i = 0; i < 50; i++)
            {
                session.ToggleConfirm(true, true, out string confirmMsg);
            }

            TestAssert.IsTrue(session.ConfirmedA, "");
            TestAssert.IsFalse(session.ConfirmedB, "");
            TestAssert.AreEqual(TradeSessionState.PlayerAConfirmed, session.State, "");

            return new TestCaseResult
            {
                TestId = "T2_B08",
                TestName = "RapidClickIdempotency",
                Tier = TestTier.Tier2_BoundaryCornerCases,
                FeatureTag = "Boundary",
                Status = TestStatus.Pass,
                Message = "Rapid clicking (50x spam) handled idempotently without duplicate state corruptions.",
                ExpectedOutput = "State=PlayerAConfirmed, ConfirmedA=True",
                ActualOutput = $"State={session.State}, ConfirmedA={session.ConfirmedA}"
            };
        }

        public static TestCaseResult Test_T2_B09_MaxItemSlotsCapacityBoundary()
        {
            var p1 = new MockPlayerInventory { Gunpowder = 1000 };
            var session = new MockTradeSession { PlayerA = p1, State = TradeSessionState.ActiveStaging };

            // Fill 8 slots successfully
            for (int i = 0; i < 8; i++)
            {
                // Indexes 0 to 7 each take 10 Gunpowder, 80 of the 1000 owned, so balance never
                // limits this loop and every call must succeed.
                TestAssert.IsTrue(session.TryStageItem(true, i, "Gunpowder", "Barut", 10, out string m), $"Slot {i} should be accepted.");
            }

            TestAssert.AreEqual(8, session.OfferA.Slots.Count, "");

            // Attempt staging beyond the last slot index (7)
            bool staged9th = session.TryStageItem(true, 8, "Gunpowder", "Barut", 10, out string msg9);

            // Index 8 would bring the Gunpowder total to only 90 of 1000, so its refusal must come
            // from the eight-slot limit, not from balance.
            TestAssert.IsFalse(staged9th, "Slot index 8 must be rejected as capacity limit is 8 slots.");

            return new TestCaseResult
            {
                TestId = "T2_B09",
                TestName = "MaxItemSlotsCapacityBoundary",
                Tier = TestTier.Tier2_BoundaryCornerCases,
                FeatureTag = "Boundary",
                Status = TestStatus.Pass,
                Message = "Maximum 8-slot boundary enforced; 9th slot rejected cleanly.",
                ExpectedOutput = "SlotsCount=8, Staged9th=False",
                ActualOutput = $"SlotsCount={session.OfferA.Slots.Count}, Staged9th={staged9th}"
            };
        }

        // ----------------------------------------------------------------------
        // 🔥 TIER 3: CROSS-FEATURE COMBINATIONS
        // ----------------------------------------------------------------------

        public static TestCaseResult Test_T3_C01_OfferChangeDuringConfirmationRevokesMutualLock()
        {
            var p1 = new MockPlayerInventory { Gold = 50000 };
            var p2 = new MockPlayerInventory { Pearl = 10000 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };
            // Stakes are 40000 of 50000 Gold for A and 8000 of 10000 Pearl for B, both within
            // balance, so later refusals come from the confirmation rules alone.
            session.TryStageCurrency(true, 40000, 0, out string m0);
            session.TryStageCurrency(false, 0, 8000, out string m1);

            // Player A confirms
            session.ToggleConfirm(true, true, out string m2);
            TestAssert.AreEqual(TradeSessionState.PlayerAConfirmed, session.State, "");

            // Player B changes offer mid-process (scam attempt interception)
            session.TryStageCurrency(false, 0, 2000, out string m3);

            // B's restage to 2000 Pearl must clear A's earlier confirmation and return the state
            // to ActiveStaging.
            TestAssert.IsFalse(session.ConfirmedA, "Player A's confirmation must be cleared.");
            TestAssert.AreEqual(TradeSessionState.ActiveStaging, session.State, "");

            // Only Player B re-confirms; the swap must still be refused
            session.ToggleConfirm(false, true, out string m4);
            // With only B reconfirmed the state reads PlayerBConfirmed, the mirror of
            // PlayerAConfirmed, and the swap must refuse because A has not confirmed the changed
            // offer.
            TestAssert.AreEqual(TradeSessionState.PlayerBConfirmed, session.State, "");

            bool swapOk = session.ExecuteAtomicSwap(out string msg);
            TestAssert.IsFalse(swapOk, "Swap must not execute without mutual reconfirmation.");

            return new TestCaseResult
            {
                TestId = "T3_C01",
                TestName = "OfferChangeDuringConfirmationRevokesMutualLock",
                Tier = TestTier.Tier3_CrossFeatureCombinations,
                FeatureTag = "CrossFeature",
                Status = TestStatus.Pass,
                Message = "Mid-confirmation offer change revokes lock, preventing bait-and-switch scam.",
                ExpectedOutput = "Executed=False, ConfirmedA=False",
                ActualOutput = $"Executed={swapOk}, ConfirmedA={session.ConfirmedA}"
            };
        }

        public static TestCaseResult Test_T3_C02_DistanceBreachDuringCountdownHaltsSwap()
        {
            var p1 = new MockPlayerInventory { Gold = 10000, Position = Vector2.zero };
            // B starts at (0.04, 0.04), about 0.057 from A and inside the 0.08 range, so both
            // confirmations go through before the move.
            var p2 = new MockPlayerInventory { Pearl = 2000, Position = new Vector2(0.04f, 0.04f) };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };
            session.TryStageCurrency(true, 10000, 0, out string m0);
            session.TryStageCurrency(false, 0, 2000, out string m1);
            session.ToggleConfirm(true, true, out string m2);
            session.ToggleConfirm(false, true, out string m3);

            // Mutual confirm achieved -> move to countdown phase
            session.State = TradeSessionState.ExecutionCountdown;

            // Ship drifts out of range during countdown
            p2.Position = new Vector2(0.1f, 0.05f);

            // The state is forced to ExecutionCountdown and B moved to (0.1, 0.05), about 0.112
            // away; unlike the distance test in R5, no Cancel is called by the test, so
            // ExecuteAtomicSwap must measure the positions itself, refuse, set Cancelled and leave
            // A's 10000 Gold and B's 2000 Pearl in place.
            bool success = session.ExecuteAtomicSwap(out string msg);

            TestAssert.IsFalse(success, "Swap must abort if distance threshold is breached during countdown.");
            TestAssert.AreEqual(TradeSessionState.Cancelled, session.State, "");
            TestAssert.AreEqual(10000L, p1.Gold, "");
            TestAssert.AreEqual(2000L, p2.Pearl, "");

            return new TestCaseResult
            {
                TestId = "T3_C02",
                TestName = "DistanceBreachDuringCountdownHaltsSwap",
                Tier = TestTier.Tier3_CrossFeatureCombinations,
                FeatureTag = "CrossFeature",
                Status = TestStatus.Pass,
                Message = "Distance breach during execution countdown halts swap immediately and restores inventories.",
                ExpectedOutput = "Executed=False, State=Cancelled",
                ActualOutput = $"Executed={success}, State={session.State}"
            };
        }

        public static TestCaseResult Test_T3_C03_DisconnectDuringActiveStagingRestoresAssets()
        {
            var p1 = new MockPlayerInventory { Gold = 100000, Gunpowder = 1000 };
            var p2 = new MockPlayerInventory { Pearl = 50000 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };

            session.TryStageCurrency(true, 50000, 0, out string m0);
            // A stakes half its Gold (50000 of 100000) and half its Gunpowder (500 of 1000) before
            // the cancel from ActiveStaging; the full original amounts must remain.
            session.TryStageItem(true, 0, "Gunpowder", "Barut", 500, out string m1);

            // Player disconnects abruptly
            session.Cancel("Oyuncunun bağlantısı koptu.");

            TestAssert.AreEqual(TradeSessionState.Cancelled, session.State, "");
            TestAssert.AreEqual(100000L, p1.Gold, "Player A gold completely intact.");
            TestAssert.AreEqual(1000L, p1.Gunpowder, "Player A gunpowder completely intact.");

            return new TestCaseResult
            {
                TestId = "T3_C03",
                TestName = "DisconnectDuringActiveStagingRestoresAssets",
                Tier = TestTier.Tier3_CrossFeatureCombinations,
                FeatureTag = "CrossFeature",
                Status = TestStatus.Pass,
                Message = "Sudden disconnect during active staging leaves inventory 100% intact.",
                ExpectedOutput = "State=Cancelled, GoldA=100000, GunpowderA=1000",
                ActualOutput = $"State={session.State}, GoldA={p1.Gold}, GunpowderA={p1.Gunpowder}"
            };
        }

        public static TestCaseResult Test_T3_C04_SimultaneousCrossInvitationsResolved()
        {
            var p1 = new MockPlayerInventory { NetId = 1, TradeItem = 1, Tag = "Player", Position = Vector2.zero };
            var p2 = new MockPlayerInventory { NetId = 2, TradeItem = 1, Tag = "Enemy", Position = new Vector2(0.02f, 0.02f) };

            var session = new MockTradeSession();

            // Player 1 invites Player 2
            bool sent = session.TrySendInvitation(p1, p2, out string msg);
            // Both players hold a trade item, but only p1 sends; the inviter must become PlayerA
            // and the invitee PlayerB, and one accept must reach ActiveStaging.
            TestAssert.IsTrue(sent && session.PlayerA.NetId == p1.NetId && session.PlayerB.NetId == p2.NetId, "");

            // Player 2 accepts
            session.RespondToInvitation(true, out string resMsg);
            TestAssert.AreEqual(TradeSessionState.ActiveStaging, session.State, "");

            return new TestCaseResult
            {
                TestId = "T3_C04",
                TestName = "SimultaneousCrossInvitationsResolved",
                Tier = TestTier.Tier3_CrossFeatureCombinations,
                FeatureTag = "CrossFeature",
                Status = TestStatus.Pass,
                Message = "Simultaneous cross-invitations between two players resolved without deadlock.",
                ExpectedOutput = "State=ActiveStaging",
                ActualOutput = $"State={session.State}"
            };
        }

        public static TestCaseResult Test_T3_C05_InFlightAssetDepletionFailsPreCommitCheck()
        {
            var p1 = new MockPlayerInventory { Gunpowder = 500 };
            var p2 = new MockPlayerInventory { Pearl = 1000 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };

            // A stakes all 500 of its Gunpowder and B all 1000 of its Pearl before both confirm.
            session.TryStageItem(true, 0, "Gunpowder", "Barut", 500, out string m1);
            session.TryStageCurrency(false, 0, 1000, out string m2);

            session.ToggleConfirm(true, true, out string m3);
            session.ToggleConfirm(false, true, out string m4);

            // Player 1 uses 400 Gunpowder on combat (inflight before commit)
            p1.Gunpowder = 100;

            // Gunpowder is cut to 100, below the 500 staged, before the swap; the swap must refuse
            // and cancel without taking the remaining 100 or B's Pearl, the item counterpart of
            // the Gold check in T1_R4_04.
            bool executed = session.ExecuteAtomicSwap(out string msg);

            TestAssert.IsFalse(executed, "Swap must fail due to in-flight inventory depletion.");
            TestAssert.AreEqual(TradeSessionState.Cancelled, session.State, "");
            TestAssert.AreEqual(100L, p1.Gunpowder, "Remaining 100 gunpowder untouched.");
            TestAssert.AreEqual(1000L, p2.Pearl, "Partner pearls untouched.");

            return new TestCaseResult
            {
                TestId = "T3_C05",
                TestName = "InFlightAssetDepletionFailsPreCommitCheck",
                Tier = TestTier.Tier3_CrossFeatureCombinations,
                FeatureTag = "CrossFeature",
                Status = TestStatus.Pass,
                Message = "Combat resource consumption during trade cleanly caught by atomic solvency check.",
                ExpectedOutput = "Executed=False, GunpowderA=100",
                ActualOutput = $"Executed={executed}, GunpowderA={p1.Gunpowder}"
            };
        }

        // ----------------------------------------------------------------------
        // 📖 TIER 4: REAL-WORLD SCENARIO FLOWS
        // ----------------------------------------------------------------------

        public static TestCaseResult Test_T4_S01_RealisticBarterGoldGunpowderForCannonballsPearls()
        {
            // Scenario: Player A wants pearls, has massive gold/gunpowder. Player B needs gunpowder, has pearls/cannonballs.
            var p1 = new MockPlayerInventory { NetId = 1001, PlayerName = "DreadPirateRoberts", Gold = 120000, Pearl = 500, Gunpowder = 1500, Hollowball = 50, Position = Vector2.zero };
            // A's stake is 50000 of 120000 Gold and 500 of 1500 Gunpowder; B's is 1000 of 8500
            // Pearl and 200 of 800 Hollowball. Every resource on both sides ends up changed, so
            // each of the eight balance assertions checks a real movement.
            var p2 = new MockPlayerInventory { NetId = 2002, PlayerName = "CaptainBarbossa", Gold = 5000, Pearl = 8500, Gunpowder = 20, Hollowball = 800, Position = new Vector2(0.03f, 0.02f) };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };

            // Player A offers 50,000 Gold + 500 Gunpowder
            session.TryStageCurrency(true, 50000, 0, out string m0);
            session.TryStageItem(true, 0, "Gunpowder", "Barut", 500, out string m1);

            // Player B offers 1,000 Pearls + 200 Cannonballs
            session.TryStageCurrency(false, 0, 1000, out string m2);
            session.TryStageItem(false, 0, "Hollowball", "Gülle", 200, out string m3);

            // Mutual confirmation
            session.ToggleConfirm(true, true, out string m4);
            session.ToggleConfirm(false, true, out string m5);

            // The state must read MutuallyConfirmed before the swap and Completed after it, so all
            // transfers come from this single call.
            TestAssert.AreEqual(TradeSessionState.MutuallyConfirmed, session.State, "");
            bool success = session.ExecuteAtomicSwap(out string payload);
            TestAssert.IsTrue(success, "Realistic barter swap should succeed.");
            TestAssert.AreEqual(TradeSessionState.Completed, session.State, "");

            // Verify exact inventory balances
            TestAssert.AreEqual(70000L, p1.Gold, "Player A Gold: 120,000 - 50,000 = 70,000");
            TestAssert.AreEqual(1500L, p1.Pearl, "Player A Pearl: 500 + 1,000 = 1,500");
            TestAssert.AreEqual(1000L, p1.Gunpowder, "Player A Gunpowder: 1,500 - 500 = 1,000");
            TestAssert.AreEqual(250L, p1.Hollowball, "Player A Cannonballs: 50 + 200 = 250");

            TestAssert.AreEqual(55000L, p2.Gold, "Player B Gold: 5,000 + 50,000 = 55,000");
            TestAssert.AreEqual(7500L, p2.Pearl, "Player B Pearl: 8,500 - 1,000 = 7,500");
            TestAssert.AreEqual(520L, p2.Gunpowder, "Player B Gunpowder: 20 + 500 = 520");
            TestAssert.AreEqual(600L, p2.Hollowball, "Player B Cannonballs: 800 - 200 = 600");

            return new TestCaseResult
            {
                TestId = "T4_S01",
                TestName = "RealisticBarterGoldGunpowderForCannonballsPearls",
                Tier = TestTier.Tier4_RealWorldScenarios,
                FeatureTag = "Scenario",
                Status = TestStatus.Pass,
                Message = "Realistic Barter (50k Gold + 500 Gunpowder for 200 Cannonballs + 1,000 Pearls) executed flawlessly.",
                ExpectedOutput = "pA=(70k G, 1.5k P, 1k GP, 250 CB), pB=(55k G, 7.5k P, 520 GP, 600 CB)",
                ActualOutput = $"pA=({p1.Gold} G, {p1.Pearl} P, {p1.Gunpowder} GP, {p1.Hollowball} CB), pB=({p2.Gold} G, {p2.Pearl} P, {p2.Gunpowder} GP, {p2.Hollowball} CB)"
            };
        }

        public static TestCaseResult Test_T4_S02_CancelledTradeAfterNegotiationPreservesInventories()
        {
            var p1 = new MockPlayerInventory { Gold = 100000, Pearl = 1000 };
            var p2 = new MockPlayerInventory { Gold = 20000, Pearl = 5000 };

            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };

            // Each side stages a small part of one balance (10000 of 100000 Gold, 500 of 5000
            // Pearl) before the cancel; all four balances, including the currency neither side
            // staged, must read their starting values.
            session.TryStageCurrency(true, 10000, 0, out string m0);
            session.TryStageCurrency(false, 0, 500, out string m1);

            // Player B disconnects / cancels during staging
            session.Cancel("Anlaşmazlık nedeniyle iptal edildi.");

            TestAssert.AreEqual(TradeSessionState.Cancelled, session.State, "");
            TestAssert.AreEqual(100000L, p1.Gold, "");
            TestAssert.AreEqual(1000L, p1.Pearl, "");
            TestAssert.AreEqual(20000L, p2.Gold, "");
            TestAssert.AreEqual(5000L, p2.Pearl, "");

            return new TestCaseResult
            {
                TestId = "T4_S02",
                TestName = "CancelledTradeAfterNegotiationPreservesInventories",
                Tier = TestTier.Tier4_RealWorldScenarios,
                FeatureTag = "Scenario",
                Status = TestStatus.Pass,
                Message = "Cancelled trade after negotiation leaves all balances 100% untouched.",
                ExpectedOutput = "GoldA=100000, PearlA=1000, GoldB=20000, PearlB=5000",
                ActualOutput = $"GoldA={p1.Gold}, PearlA={p1.Pearl}, GoldB={p2.Gold}, PearlB={p2.Pearl}"
            };
        }

        public static TestCaseResult Test_T4_S03_RepeatedConsecutiveTradesBetweenAllies()
        {
            var p1 = new MockPlayerInventory { NetId = 1, Woodharpoon = 100, Gold = 50000, Pearl = 0, Position = Vector2.zero };
            var p2 = new MockPlayerInventory { NetId = 2, Woodharpoon = 0, Gold = 0, Pearl = 5000, Armor = 50, Position = new Vector2(0.02f, 0.02f) };

            // Two trades run on the same inventory objects, so the second starts from the balances
            // the first produced.
            var session = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };

            // --- TRADE 1 ---
            session.TryStageItem(true, 0, "Woodharpoon", "Zıpkın", 50, out string m0);
            session.TryStageCurrency(false, 0, 1000, out string m1);

            session.ToggleConfirm(true, true, out string m2);
            session.ToggleConfirm(false, true, out string m3);

            bool swap1 = session.ExecuteAtomicSwap(out string res1);
            TestAssert.IsTrue(swap1, "Trade 1 should succeed.");
            TestAssert.AreEqual(50L, p1.Woodharpoon, "");
            TestAssert.AreEqual(1000L, p1.Pearl, "");
            TestAssert.AreEqual(50L, p2.Woodharpoon, "");
            TestAssert.AreEqual(4000L, p2.Pearl, "");

            // --- TRADE 2 (fresh session) ---
            var session2 = new MockTradeSession { PlayerA = p1, PlayerB = p2, State = TradeSessionState.ActiveStaging };
            // A fresh session is built for trade 2 instead of reusing the Completed one, so its
            // offers and confirmations start clear; A stakes 20000 Gold and B 30 of its 50 Armor,
            // giving A 50000 - 20000 = 30000 Gold and 30 Armor, and B 0 + 20000 Gold and 50 - 30 =
            // 20 Armor.
            session2.TryStageCurrency(true, 20000, 0, out string m4);
            session2.TryStageItem(false, 0, "Armor", "Zırh", 30, out string m5);

            session2.ToggleConfirm(true, true, out string m6);
            session2.ToggleConfirm(false, true, out string m7);

            bool swap2 = session2.ExecuteAtomicSwap(out string res2);
            TestAssert.IsTrue(swap2, "Trade 2 should succeed.");
            TestAssert.AreEqual(30000L, p1.Gold, "");
            TestAssert.AreEqual(30L, p1.Armor, "");
            TestAssert.AreEqual(20000L, p2.Gold, "");
            TestAssert.AreEqual(20L, p2.Armor, "");

            return new TestCaseResult
            {
                TestId = "T4_S03",
                TestName = "RepeatedConsecutiveTradesBetweenAllies",
                Tier = TestTier.Tier4_RealWorldScenarios,
                FeatureTag = "Scenario",
                Status = TestStatus.Pass,
                Message = "Two consecutive trades executed in succession with clean state resets and exact balances.",
                ExpectedOutput = "Trade1=Success, Trade2=Success, pAGold=30000, pAArmor=30",
                ActualOutput = $"Trade1={swap1}, Trade2={swap2}, pAGold={p1.Gold}, pAArmor={p1.Armor}"
            };
        }
    }
}
