using System;
using System.IO;
using DCAppleLib;
using IdentifyPages.Rul;
using TDCOLib;

namespace IdentifyPages.Rul.Tests
{
    /// <summary>
    /// A ruleset over a settings folder of its own, as the host makes one.
    /// </summary>
    internal static class TestSupport
    {
        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "idp-tests-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static Ruleset NewRuleset(string folder = null)
        {
            Ruleset ruleset = new Ruleset();
            // The finalizers name WPF types, which don't load here.
            GC.SuppressFinalize(ruleset);
            ruleset.Set("ConfigBase", folder ?? NewFolder());
            return ruleset;
        }

        /// <summary>
        /// A setup file with a batch type and the page types Letter and Invoice.
        /// </summary>
        internal static DCOSetup NewSetup(string folder)
        {
            string path = Path.Combine(folder, "Setup.xml");
            File.WriteAllText(path, "<S><B type=\"Batch\"/><D type=\"Document\"/><P type=\"Letter\"/><P type=\"Invoice\"/></S>");
            return new DCOSetup(path);
        }

        /// <summary>
        /// A view model made and loaded the way SettingsControl does it.
        /// </summary>
        internal static SettingsControlVm LoadedVm(Ruleset ruleset, IDCOSetup setup)
        {
            SettingsControlVm vm = new SettingsControlVm(new TestAppInfo(), setup, ruleset);
            vm.Load(ruleset);
            vm.SettingsLoaded();
            return vm;
        }
    }

    /// <summary>
    /// The host's application object.
    /// </summary>
    internal class TestAppInfo : IDCAppInfo
    {
        public string Name { get { return "TestApp"; } }

        public bool GetKeyValue(string bstrKey, EStorageMode EStorageMode, bool bEncoded, out string pbstrRes)
        {
            pbstrRes = Path.Combine(Path.GetTempPath(), "fingerprint");
            return true;
        }
    }
}
