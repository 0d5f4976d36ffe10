using System;
using System.IO;
using IdentifyPages.Rul;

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
    }
}
