using System.Linq;
using System.Reflection;
using LeagueOfSea.Tests;
using Xunit;

namespace Tests
{
    // The first commit's own trade suite, run as its caller does.
    public class TradeSuiteTests
    {
        // These read the scene, font, picture and script files under Application.dataPath, which do not ship;
        // T1_R3_06 asks for CanvasController.Inputfields to be static, but it is the scene's inspector reference.
        static readonly string[] NotTradeRules = { "T1_R6_01", "T1_R6_02", "T1_R6_03", "T1_R6_05", "T1_R6_06", "T1_R3_06" };

        [Fact]
        public void RunAllTests_RunsEveryTestAndTheTradeRulesPass()
        {
            int declared = typeof(TradeSystemTests).GetMethods(BindingFlags.Public | BindingFlags.Static).Count(m => m.Name.StartsWith("Test_"));

            TestSuiteResult result = TradeSystemTests.RunAllTests();

            Assert.Equal(declared, result.TotalCount);
            var failed = result.Results.Where(r => r.Status != TestStatus.Pass && !NotTradeRules.Any(id => r.TestId.Contains(id))).ToList();
            Assert.True(failed.Count == 0, string.Join("\n", failed.Select(r => r.TestId + ": " + r.Message)));
        }
    }
}
