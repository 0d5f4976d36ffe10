/*
 * Runs the ruleset outside its host program. It checks for exactly two arguments, creates the
 * settings folder and attaches a handler that prints each callback event. It then sets ConfigBase,
 * Application and SetupDCO, in that order, before calling ShowRuleset, and prints UIResult and
 * Ruleset afterwards.
 */
using System;
using System.IO;
using DCAppleLib;
using IdentifyPages.Rul;
using TDCOLib;

namespace Host
{
    /// <summary>
    /// Plays the host program's part: loads the ruleset, hands it its settings folder, the
    /// application and the setup DCO, shows it and prints what it hands back.
    /// Usage: Host.exe setupFile settingsFolder
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: Host <setup file> <settings folder>");
                return 1;
            }
            // Resolves a relative folder against the current directory, so the ruleset receives an
            // absolute path.
            string settings = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(settings);

            Ruleset ruleset = new Ruleset();
            ruleset.CallBackEvent += (sender, e) =>
            {
                object ev = ruleset.Get("Event");
                // An event arrives either as a name-and-data array, printed as "name data", or as
                // a single value, printed as is.
                object[] nameAndData = ev as object[];
                Console.WriteLine("Event: " + (nameAndData == null ? ev : nameAndData[0] + " " + nameAndData[1]));
            };
            ruleset.Set("ConfigBase", settings);
            ruleset.Set("Application", new AppInfo(Path.Combine(settings, "fingerprint")));
            ruleset.Set("SetupDCO", new DCOSetup(Path.GetFullPath(args[0])));

            Console.WriteLine("ShowRuleset: " + ruleset.ShowRuleset());
            Console.WriteLine("UIResult: " + ruleset.Get("UIResult"));
            Console.WriteLine(ruleset.Get("Ruleset"));
            return 0;
        }
    }

    /// <summary>
    /// The host's application object.
    /// </summary>
    internal class AppInfo : IDCAppInfo
    {
        private readonly string fingerprintFolder;

        public AppInfo(string fingerprintFolder)
        {
            this.fingerprintFolder = fingerprintFolder;
        }

        public string Name { get { return "Host"; } }

        public bool GetKeyValue(string bstrKey, EStorageMode EStorageMode, bool bEncoded, out string pbstrRes)
        {
            pbstrRes = bstrKey == "*/fingerprint" ? fingerprintFolder : null;
            return pbstrRes != null;
        }
    }
}
