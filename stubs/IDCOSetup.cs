// Stand-in for the host's TDCOLib library, which can't be had here: the setup DCO as
// SettingsControlVm, SettingsControl and Ruleset call it.
namespace TDCOLib
{
    /// <summary>
    /// The host's setup DCO: the batch, document and page types and their variables.
    /// </summary>
    public interface IDCOSetup
    {
        string XML { get; }
        string Path { get; }
        void ReadLock(string path);
        void WriteSetup(string path);
        void UnlockIt();
        IDCOSetupNode GetNode(int level, int index);
        IDCOSetupNode GetNodeByName(int level, string name);
    }

    /// <summary>
    /// One type of the setup DCO, with its variables read and written by name.
    /// </summary>
    public interface IDCOSetupNode
    {
        string this[string name] { get; set; }
        void DeleteVariableByName(string name);
    }
}
