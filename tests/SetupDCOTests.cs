/*
 * Checks that saving the view model writes barcode settings into the setup file and tells the
 * host. Also checks that edits are tracked from load until the next save.
 */
using System.Collections.Generic;
using IdentifyPages.Rul;
using TDCOLib;
using Xunit;
using BarcodeMapping = IdentifyPages.Rul.SettingsControlVm.BarcodeMapping;

namespace IdentifyPages.Rul.Tests
{
    public class SetupDCOTests
    {
        [Fact]
        public void SaveWritesBarcodeSettingsIntoTheSetupFile()
        {
            string folder = TestSupport.NewFolder();
            DCOSetup setup = TestSupport.NewSetup(folder);
            Ruleset ruleset = TestSupport.NewRuleset(folder);
            List<object> events = new List<object>();
            ruleset.CallBackEvent += (s, e) => events.Add(ruleset.Get("Event"));
            SettingsControlVm vm = TestSupport.LoadedVm(ruleset, setup);
            // The page types come from the setup's P types, Invoice before Letter although the
            // file lists Letter first.
            Assert.Equal(new List<string> { "Invoice", "Letter" }, vm.Misc_PageTypes);

            vm.BC_IsEnabled = true;
            vm.BC_Mappings.Add(new BarcodeMapping("A", "Invoice"));
            vm.BC_Mappings.Add(new BarcodeMapping("B", "Invoice"));
            vm.BC_Mappings.Add(new BarcodeMapping("C", "Letter"));
            // Receipt isn't a page type in the setup, so no node is made for it.
            vm.BC_Mappings.Add(new BarcodeMapping("D", "Receipt"));
            vm.Save();

            DCOSetup saved = new DCOSetup(setup.Path);
            // Enabling barcodes sets BarcodePageID on the batch type, and each page type's
            // barcodes are joined by commas in row order.
            Assert.Equal("True", saved.GetNode(0, 0)["BarcodePageID"]);
            Assert.Equal("A,B", saved.GetNodeByName(2, "Invoice")["BarcodeIdentify"]);
            Assert.Equal("C", saved.GetNodeByName(2, "Letter")["BarcodeIdentify"]);
            Assert.Null(saved.GetNodeByName(2, "Receipt"));
            // Saving raised a callback whose Event was DCOChanged.
            Assert.Contains("DCOChanged", events);

            vm.BC_Mappings.RemoveAt(2);
            vm.Save();
            // A missing variable also reads as an empty string, so this passes whether Letter's
            // variable is emptied or removed.
            Assert.Equal("", new DCOSetup(setup.Path).GetNodeByName(2, "Letter")["BarcodeIdentify"]);

            // An added row edited after a save is written at the next one.
            vm.BC_Mappings[0].Barcode = "Z";
            vm.Save();
            Assert.Equal("Z,B", new DCOSetup(setup.Path).GetNodeByName(2, "Invoice")["BarcodeIdentify"]);
        }

        [Fact]
        public void EditsAreTrackedUntilSaved()
        {
            string folder = TestSupport.NewFolder();
            DCOSetup setup = TestSupport.NewSetup(folder);
            Ruleset ruleset = TestSupport.NewRuleset(folder);
            SettingsControlVm first = TestSupport.LoadedVm(ruleset, setup);
            first.BC_Mappings.Add(new BarcodeMapping("A", "Invoice"));
            first.BC_Mappings.Add(new BarcodeMapping("B", "Letter"));
            first.Save();

            List<object> events = new List<object>();
            ruleset.CallBackEvent += (s, e) => events.Add(ruleset.Get("Event"));
            SettingsControlVm vm = TestSupport.LoadedVm(ruleset, setup);
            // A freshly loaded model has no changes.
            Assert.False(vm.SettingsHaveChangedEx());

            // Moved up the way SettingsControl moves a row.
            BarcodeMapping moved = vm.BC_Mappings[1];
            vm.BC_Mappings[1] = vm.BC_Mappings[0];
            vm.BC_Mappings[0] = moved;
            vm.Blank_SizeBytes = 10;

            // The swap and the size change raise one Updated event between them, and together they
            // count as a change.
            Assert.Equal(new List<object> { "Updated" }, events);
            Assert.True(vm.SettingsHaveChangedEx());
            vm.Save();
            // Saving resets the changed state.
            Assert.False(vm.SettingsHaveChangedEx());
        }
    }
}
