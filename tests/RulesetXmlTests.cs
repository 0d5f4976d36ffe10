/*
 * Saves view model edits into a fresh ruleset, then parses the XML that Get("Ruleset") returns and
 * checks its layout, disabled flags, function names and argument values. Two more tests load
 * instead: one reads a config file that holds a bad value, and one reads a number back under
 * another culture.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IdentifyPages.Rul;
using Xunit;
using KeywordMapping = IdentifyPages.Rul.SettingsControlVm.KeywordMapping;
using PageTypeMapping = IdentifyPages.Rul.SettingsControlVm.PageTypeMapping;

namespace IdentifyPages.Rul.Tests
{
    public class RulesetXmlTests
    {
        /// <summary>
        /// Gives each test its own folder, ruleset and setup, applies the test's edits to a loaded
        /// view model, then saves, so the ruleset holds XML written from those edits.
        /// </summary>
        private static Ruleset SavedRuleset(System.Action<SettingsControlVm> edit)
        {
            string folder = TestSupport.NewFolder();
            Ruleset ruleset = TestSupport.NewRuleset(folder);
            SettingsControlVm vm = TestSupport.LoadedVm(ruleset, TestSupport.NewSetup(folder));
            edit(vm);
            vm.Save();
            return ruleset;
        }

        /// <summary>
        /// Single fails the test if no part, or more than one, has this name.
        /// </summary>
        private static XElement Part(XDocument rul, string name)
        {
            return rul.Root.Elements("part").Single(p => (string)p.Attribute("name") == name);
        }

        [Fact]
        public void RulesetHoldsTheSavedSettings()
        {
            Ruleset ruleset = SavedRuleset(vm =>
            {
                vm.Blank_SizeBytes = 2048;
                vm.Blank_PageType = "Letter";
                vm.LastType_IsEnabled = true;
                vm.LastType_Mappings.Add(new PageTypeMapping("Letter", "Invoice"));
            });

            string xml = (string)ruleset.Get("Ruleset");
            // Each part starts a new line indented by two spaces.
            Assert.Contains("\n  <part", xml);
            XDocument rul = XDocument.Parse(xml);
            XElement blank = Part(rul, "Blank pages");
            // The enabled Blank pages part has no disabled attribute at all, while Keywords, never
            // enabled here, carries disabled="true".
            Assert.Null(blank.Attribute("disabled"));
            Assert.Equal(new[] { "2048", "Letter" }, blank.Descendants("a").Take(2).Select(a => (string)a.Attribute("v")));
            Assert.Equal("true", (string)Part(rul, "Keywords").Attribute("disabled"));
            // Last type functions are named by page type plus a counter from 1, and an enabled one
            // keeps its disabled attribute, set to "False".
            XElement lastType = Part(rul, "Last page type").Elements("func").Single(f => (string)f.Attribute("name") == "Last type Letter1");
            Assert.Equal("False", (string)lastType.Attribute("disabled"));
            // Letter opens the six arguments and Invoice closes them; null marks an a element with
            // no v attribute, which differs from the empty string.
            Assert.Equal(new[] { "Letter", null, "", null, null, "Invoice" }, lastType.Descendants("a").Select(a => (string)a.Attribute("v")));
        }

        [Fact]
        public void KeywordsAreSplitIntoFunctionsOfTwentyFivePerPageType()
        {
            // There are thirty Invoice keywords and one Letter keyword; with at most 25 keywords
            // per function, Invoice needs two functions and Letter needs one.
            Ruleset ruleset = SavedRuleset(vm =>
            {
                vm.Keyword_IsEnabled = true;
                for (int i = 0; i < 30; ++i) vm.Keyword_Mappings.Add(new KeywordMapping("k" + i, "Invoice"));
                vm.Keyword_Mappings.Add(new KeywordMapping("dear", "Letter"));
            });

            XElement[] funcs = Part(XDocument.Parse((string)ruleset.Get("Ruleset")), "Keywords").Elements("func").ToArray();
            Assert.Equal(new[] { "Keyword Invoice1", "Keyword Invoice2", "Keyword Letter1" }, funcs.Select(f => (string)f.Attribute("name")));
            Assert.All(funcs, f => Assert.Equal("False", (string)f.Attribute("disabled")));
            // Per function, these are the find element's non-empty values: the function's own name
            // first, then its keywords.
            string[][] keys = funcs.Select(f => f.Element("find").Elements().Select(a => (string)a.Attribute("v")).Where(v => v != "").ToArray()).ToArray();
            // Invoice1 plus k0 to k24 makes 26.
            Assert.Equal(26, keys[0].Length);
            Assert.Equal(new[] { "Invoice2", "k25", "k26", "k27", "k28", "k29" }, keys[1]);
            Assert.Equal(new[] { "Letter1", "dear" }, keys[2]);
            Assert.Equal("Invoice2", (string)funcs[1].Element("if").Element("a").Attribute("v"));
        }

        [Fact]
        public void SkipJobsGiveOneFunctionPerJobName()
        {
            // The empty entry in A,,B makes no function, while a ruleset with no skip jobs still
            // has one Skip job function, with an empty value.
            XDocument skipping = XDocument.Parse((string)SavedRuleset(vm => vm.Adv_ScanSrc_SkipJobs = "A,,B").Get("Ruleset"));
            XDocument none = XDocument.Parse((string)SavedRuleset(vm => { }).Get("Ruleset"));

            string[] Skipped(XDocument rul) => Part(rul, "Scan source").Elements("func")
                .Where(f => (string)f.Attribute("name") == "Skip job").Select(f => (string)f.Element("a").Attribute("v")).ToArray();
            Assert.Equal(new[] { "A", "B" }, Skipped(skipping));
            Assert.Equal(new[] { "" }, Skipped(none));
        }

        [Fact]
        public void AValueThatDoesNotParseKeepsItsDefaultAndIsReported()
        {
            string folder = TestSupport.NewFolder();
            // The config file in the ruleset's folder gives a size that isn't a number and a valid
            // page type.
            File.WriteAllText(Path.Combine(folder, "IdentifyPages.Rul.dll.config"),
                "<configuration><appSettings><add key=\"Blank_SizeBytes\" value=\"abc\"/><add key=\"Blank_PageType\" value=\"Letter\"/></appSettings></configuration>");
            Ruleset ruleset = TestSupport.NewRuleset(folder);

            SettingsControlVm vm = TestSupport.LoadedVm(ruleset, TestSupport.NewSetup(folder));

            // abc fails to parse, so the size keeps 1500 and the error message names both the key
            // and the value, while the next key still loads.
            Assert.Equal(1500, vm.Blank_SizeBytes);
            Assert.Contains("Blank_SizeBytes", vm.Misc_ErrorMsg);
            Assert.Contains("abc", vm.Misc_ErrorMsg);
            Assert.Equal("Letter", vm.Blank_PageType);
        }

        [Fact]
        public void NumbersLoadInTheCultureTheyWereSavedIn()
        {
            string folder = TestSupport.NewFolder();
            Ruleset ruleset = TestSupport.NewRuleset(folder);
            TDCOLib.DCOSetup setup = TestSupport.NewSetup(folder);
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // German writes 0.75 with a decimal comma and US English expects a point, so the
                // value only comes back if the number is read in the culture it was saved in.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                SettingsControlVm saving = TestSupport.LoadedVm(ruleset, setup);
                saving.CC_ProblemValue = 0.75;
                saving.Save();
                CultureInfo.CurrentCulture = new CultureInfo("en-US");

                Assert.Equal(0.75, TestSupport.LoadedVm(ruleset, setup).CC_ProblemValue);
            }
            finally
            {
                // Restores the thread's culture so that later tests aren't affected.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
