// Stand-in for the host's TDCOLib library, which can't be had here: a setup DCO read from and
// written to a setup file, for the members that the plug-in calls.
using System.IO;
using System.Xml;

namespace TDCOLib
{
    /// <summary>
    /// A setup DCO over a setup file: an S element whose children B, D and P are the levels 0, 1
    /// and 2, each with a type attribute and its variables as V children, for example
    /// &lt;V n="BarcodeTypes"&gt;3&lt;/V&gt;.
    /// </summary>
    public class DCOSetup : IDCOSetup
    {
        private static readonly string[] LEVELS = { "B", "D", "P" };
        private XmlDocument setup = new XmlDocument();
        private FileStream locked;

        public DCOSetup(string path)
        {
            Path = path;
            setup.Load(path);
        }

        public string XML { get { return setup.OuterXml; } }

        public string Path { get; private set; }

        /// <summary>
        /// Reads the file again and keeps it open for writing until UnlockIt.
        /// </summary>
        public void ReadLock(string path)
        {
            UnlockIt();
            locked = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            setup.Load(locked);
        }

        public void WriteSetup(string path)
        {
            if (locked == null || locked.Name != System.IO.Path.GetFullPath(path))
            {
                setup.Save(path);
                return;
            }
            locked.SetLength(0);
            setup.Save(locked);
            locked.Flush();
        }

        public void UnlockIt()
        {
            if (locked != null) locked.Dispose();
            locked = null;
        }

        public IDCOSetupNode GetNode(int level, int index)
        {
            XmlElement node = (XmlElement)setup.DocumentElement.SelectNodes(LEVELS[level]).Item(index);
            return node == null ? null : new DCOSetupNode(node);
        }

        public IDCOSetupNode GetNodeByName(int level, string name)
        {
            foreach (XmlElement node in setup.DocumentElement.SelectNodes(LEVELS[level]))
            {
                if (node.GetAttribute("type") == name) return new DCOSetupNode(node);
            }
            return null;
        }
    }

    /// <summary>
    /// One type of the setup file, with its V children as variables.
    /// </summary>
    public class DCOSetupNode : IDCOSetupNode
    {
        private readonly XmlElement node;

        public DCOSetupNode(XmlElement node)
        {
            this.node = node;
        }

        public string this[string name]
        {
            get
            {
                XmlElement variable = Variable(name);
                return variable == null ? "" : variable.InnerText;
            }
            set
            {
                XmlElement variable = Variable(name);
                if (variable == null)
                {
                    variable = node.OwnerDocument.CreateElement("V");
                    variable.SetAttribute("n", name);
                    node.AppendChild(variable);
                }
                variable.InnerText = value;
            }
        }

        public void DeleteVariableByName(string name)
        {
            XmlElement variable = Variable(name);
            if (variable != null) node.RemoveChild(variable);
        }

        private XmlElement Variable(string name)
        {
            foreach (XmlElement variable in node.SelectNodes("V"))
            {
                if (variable.GetAttribute("n") == name) return variable;
            }
            return null;
        }
    }
}
