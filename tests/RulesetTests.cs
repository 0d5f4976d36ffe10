/*
 * Checks that DCO map queries, written as kind:rule ID, return a setting's default only when the
 * rule ID is 1 to 3 and matches that rule's kind.
 */
using IdentifyPages.Rul;
using Xunit;

namespace IdentifyPages.Rul.Tests
{
    public class RulesetTests
    {
        [Fact]
        public void DCOMapsGiveTheSettingsDefaultsForValidRulesOnly()
        {
            Ruleset ruleset = TestSupport.NewRuleset();

            Assert.Equal("B", ruleset.Get("DCOMapOpenRule:1"));
            Assert.Equal("P=Other", ruleset.Get("DCOMapOpenRule:2"));
            Assert.Equal("B", ruleset.Get("DCOMapCloseRule:3"));
            Assert.Equal("", ruleset.Get("DCOMapOpenRule:4"));
            // Rule 1 maps an opening, so asking for its close map gives an empty string.
            Assert.Equal("", ruleset.Get("DCOMapCloseRule:1"));
            Assert.Equal("", ruleset.Get("DCOMapOpenRule:x"));
        }
    }
}
