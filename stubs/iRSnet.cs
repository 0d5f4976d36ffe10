// Stand-in for the host's iRRX library, which can't be had here: the interface the host
// program calls a ruleset through, and that RulesetBase implements.
using System;

namespace iRRX
{
    /// <summary>
    /// A ruleset as the host program drives it: values read and written by name, and an event
    /// that tells the host to read "Event".
    /// </summary>
    public interface iRSnet
    {
        object Get(string strName);
        void Set(string strName, object oValue);
        event EventHandler CallBackEvent;
    }
}
