/*
 * Keeps the application's user options and an ordered list of server configurations. Persistence
 * goes to a loader from SettingsLoaderFactory, and there is a separate XML import and export path.
 * Servers live in an OrderedDictionary keyed by Name, and every operation that adds, removes,
 * moves or renames one keeps each server's Index equal to its position and its Name equal to its
 * key. ExportSettings writes the scalar options as child elements of a PINsafeSettings root,
 * followed by a Servers element. ImportSettings reads the same shape back, applying defaults and
 * range checks through the Deserialize helpers, which ServerSettings also uses.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

namespace com.CydaLix.Taskbar.Tools
{
    public class Settings : IEnumerable
    {
        #region Settings keys.

        private const string USERNAME = "Username";
        private const string PERMIT_SELF_SIGNED = "PermitSelfSigned";
        private const string REMOVE_DOMAIN = "RemoveDomain";
        private const string IMAGE_LOCATION_X = "ImageLocationX";
        private const string IMAGE_LOCATION_Y = "ImageLocationY";
        private const string HELP_URL = "HelpUrl";
        private const string RESET_PIN_URL = "ResetPinUrl";
        private const string SHOW_BORDER = "ShowBorder";
        private const string IMAGE_SCALE_PERCENT = "ImageScalePercent";
        private const string CLOSE_DELAY = "CloseDelay";
        private const string PROGRAM_TO_RUN = "ProgramToRun";
        private const string PROGRAM_RUN_TYPE = "ProgramRunType";
        private const string PROGRAM_ARGUMENTS = "ProgramArguments";
        private const string PROG_WORKING_DIR = "WorkingDirectory";
        private const string SERVERS = "Servers";

        #endregion

        /// <summary>
        /// Keyed by server name and iterated in position order; each position is mirrored in the
        /// server's ServerSettings.Index.
        /// </summary>
        private readonly OrderedDictionary servers;

        private int imageLocationX;
        private int imageLocationY;
        private double imageScale;

        public Settings()
        {
            servers = new OrderedDictionary(1);
            ShowBorder = true;
            ImageScale = 1.0;
        }

        public ServerSettings this[int idx] { get { return (ServerSettings)servers[idx]; } }

        public ServerSettings this[string name] { get { return (ServerSettings)servers[name]; } }

        public string Username
        {
            get; set;
        }

        public bool PermitSelfSigned { get; set; }

        public bool RemoveDomain
        {
            get; set;
        }

        public string ProgramToRun
        {
            get; set;
        }

        public RunType ProgramRunType
        {
            get; set;
        }

        public string ProgramArguments
        {
            get; set;
        }

        public string ProgramWorkingDirectory
        {
            get; set;
        }

        /// <summary>
        /// Besides storing the value, setting either coordinate also hands it straight to a loader
        /// obtained through Loader.
        /// </summary>
        public int ImageLocationX { get { return imageLocationX; } set { imageLocationX = value; Loader.UpdateImageLocationX(value); } }

        public int ImageLocationY { get { return imageLocationY; } set { imageLocationY = value; Loader.UpdateImageLocationY(value); } }

        public double ImageScale { get { return imageScale; } set { imageScale = value; } }

        public int CloseDelay
        {
            get; set;
        }

        public int ServerCount
        {
            get { return servers.Count; }
        }

        public string[] ServerNames
        {
            get
            {
                var names = new string[ServerCount];
                for (int i = 0; i < ServerCount; i++)
                {
                    names[i] = ((ServerSettings)servers[i]).Name;
                }
                return names;
            }
        }
            
        public string HelpUrl
        {
            get; set;
        }

        public string ResetPinUrl
        {
            get; set;
        }

        public bool ShowBorder
        {
            get; set;
        }

        /// <summary>
        /// True if there are servers configured. 
        /// </summary>
        public bool Configured
        {
            get
            {
                // Only the first server is checked; an imported server without a ServerIP element
                // has Server "" and so leaves this false.
                return ServerCount > 0 && this[0].Server != "";
            }
        }

        public ServerSettings AddServer(string name)
        {
            // Returns null instead of throwing for an empty or already used name.
            if (string.IsNullOrEmpty(name) || servers.Contains(name))
            {
                return null;
            }
            var ss = new ServerSettings(name);
            AddServer(ss);
            return ss;
        }

        public void AddServer(ServerSettings newServer)
        {
            // Index is the count before adding, which is the slot the server lands in, and it
            // overwrites any Order read from XML. A duplicate or null Name makes
            // OrderedDictionary.Add throw.
            newServer.Index = ServerCount;
            servers.Add(newServer.Name, newServer);
        }

        /// <summary>
        /// Add an object of type ServerSettings to this settings.
        /// </summary>
        public void Add(object o)
        {
            // Together with IEnumerable this allows collection initializer syntax to add servers;
            // any object that is not a ServerSettings is ignored.
            ServerSettings ss = o as ServerSettings;
            if (ss != null)
            {
                AddServer(ss);
            }
        }

        public void Clear()
        {
            servers.Clear();
        }

        public void Delete()
        {
            Loader.DeleteSettings(this);
        }

        public void Load()
        {
            Loader.LoadSettings(this);
        }

        /// <summary>
        /// Each access asks the factory again, and the factory builds a new loader every time, so
        /// this class keeps no loader instance.
        /// </summary>
        private static SettingsLoader Loader
        {
            get
            {
                return SettingsLoaderFactory.Instance.GetLoader();
            }
        }

        public void Save()
        {
            Loader.SaveSettings(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates the ServerSettings values in position order, which ExportSettings relies
            // on.
            return servers.Values.GetEnumerator();
        }

        public void RemoveServer(int idx)
        {
            servers.RemoveAt(idx);
            // Renumbers the servers that slid down one slot; for example, removing 0 from A,B,C
            // leaves B at 0 and C at 1.
            for (; idx < ServerCount; idx++) this[idx].Index = idx;
        }

        public void MoveServerUp(int idx)
        {
            // Needs 1 <= idx < ServerCount. Example with idx 2 in A,B,C: C is reinserted at 1,
            // pushing B to 2, so B's Index becomes 2 and C's becomes 1.
            ServerSettings curr = this[idx];
            servers.RemoveAt(idx);
            servers.Insert(idx - 1, curr.Name, curr);
            this[idx].Index = idx;
            curr.Index = idx - 1;
        }

        public void MoveServerDown(int idx)
        {
            // Needs idx <= ServerCount - 2. After removal the list is one shorter, so inserting at
            // idx + 1 places curr after its old neighbour, which now sits at idx and is given that
            // Index.
            ServerSettings curr = this[idx];
            servers.RemoveAt(idx);
            servers.Insert(idx + 1, curr.Name, curr);
            this[idx].Index = idx;
            curr.Index = idx + 1;
        }

        public bool UpdateServerName(ServerSettings server, string name)
        {
            // The reference check rejects a different object that merely shares a stored name.
            if (!servers.Contains(server.Name) || this[server.Name] != server)
            {
                return false;
            }
            if (server.Name.Equals(name))
            {
                return true;
            }
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            // A taken name is refused rather than overwriting another server's entry.
            if (servers.Contains(name))
            {
                return false;
            }
            // Relies on Index matching the position. The key is removed and reinserted at the same
            // slot because OrderedDictionary keys cannot be changed in place, and Name is set
            // first so the key and Name agree.
            int index = server.Index;
            servers.RemoveAt(index);
            server.Name = name;
            servers.Insert(index, name, server);
            return true;
        }

        public bool Contains(string name)
        {
            return servers.Contains(name);
        }

        public static Settings ImportSettings(string fileName)
        {
            var xmlDoc = new XmlDocument();
            // With no resolver, the XmlDocument does not fetch external DTDs or entities
            // referenced by the file.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(fileName);
            XmlElement root = xmlDoc.DocumentElement;
            var settings = new Settings();
            settings.ImportFromXml(root);
            return settings;
        }

        public void ExportSettings(string fileName)
        {
            var xmlDoc = new XmlDocument();
            var root = xmlDoc.CreateElement("PINsafeSettings");
            xmlDoc.AppendChild(root);
            // SerializeElement skips null values, so unset strings produce no element and come
            // back as null on import.
            SerializeElement(root, USERNAME, Username);
            SerializeElement(root, PERMIT_SELF_SIGNED, PermitSelfSigned);
            SerializeElement(root, REMOVE_DOMAIN, RemoveDomain);
            SerializeElement(root, IMAGE_LOCATION_X, ImageLocationX);
            SerializeElement(root, IMAGE_LOCATION_Y, ImageLocationY);
            SerializeElement(root, CLOSE_DELAY, CloseDelay);
            SerializeElement(root, HELP_URL, HelpUrl);
            SerializeElement(root, RESET_PIN_URL, ResetPinUrl);
            SerializeElement(root, SHOW_BORDER, ShowBorder);
            // Stored as a percentage: scale 1.2345 becomes 123.45 and is written as "123.45", and
            // 1.0 is written as "100". Both this format and the import's double.TryParse use the
            // current culture.
            double imgScale = imageScale * 100;
            SerializeElement(root, IMAGE_SCALE_PERCENT, imgScale.ToString("##0.##"));
            SerializeElement(root, PROGRAM_TO_RUN, ProgramToRun);
            SerializeElement(root, PROGRAM_RUN_TYPE, ProgramRunType);
            SerializeElement(root, PROGRAM_ARGUMENTS, ProgramArguments);
            SerializeElement(root, PROG_WORKING_DIR, ProgramWorkingDirectory);

            var serverEls = xmlDoc.CreateElement(SERVERS);
            root.AppendChild(serverEls);
            // Each server appends its own Server element under Servers, in position order.
            foreach (ServerSettings ss in this)
            {
                ss.ExportToXml(serverEls);
            }

            // StreamWriter replaces any existing file of that name.
            using (TextWriter tw = new StreamWriter(fileName))
            using (XmlWriter xw = new XmlTextWriter(tw))
            {
                xmlDoc.WriteTo(xw);
            }
        }

        internal static void SerializeElement(XmlElement root, string name, object value)
        {
            // Skipping null leaves the element absent on import, where the Deserialize helpers map
            // it to their defaults.
            if (value == null) return;
            if (root.OwnerDocument == null) return;
            var elem = root.OwnerDocument.CreateElement(name);
            // ToString gives enum names, and True or False for bools, which are the forms
            // Enum.Parse and bool.TryParse read back.
            elem.InnerText = value.ToString();
            root.AppendChild(elem);
        }

        private void ImportFromXml(XmlElement root)
        {
            Username = DeserializeElement(root, USERNAME);
            // Both flags default to true when the element is missing or not a boolean.
            PermitSelfSigned = DeserializeBoolElement(root, PERMIT_SELF_SIGNED, true);
            RemoveDomain = DeserializeBoolElement(root, REMOVE_DOMAIN, true);
            // The fields, not the properties, so an import stores nothing until Save.
            imageLocationX = DeserializeIntElement(root, IMAGE_LOCATION_X);
            imageLocationY = DeserializeIntElement(root, IMAGE_LOCATION_Y);
            CloseDelay = DeserializeIntElement(root, CLOSE_DELAY);
            HelpUrl = DeserializeElement(root, HELP_URL);
            ResetPinUrl = DeserializeElement(root, RESET_PIN_URL);
            ShowBorder = DeserializeBoolElement(root, SHOW_BORDER, true);
            double imageScalePercent = DeserializeFloatElement(root, IMAGE_SCALE_PERCENT, 100.0);
            // Percentages outside 10 to 500 fall back to a scale of 1.0; for example, "250" gives
            // 2.5 and "5" gives 1.0.
            ImageScale = (imageScalePercent >= 10.0 && imageScalePercent <= 500.0) ? imageScalePercent/100.0 : 1.0;
            ProgramToRun = DeserializeElement(root, PROGRAM_TO_RUN);
            ProgramArguments = DeserializeElement(root, PROGRAM_ARGUMENTS);
            ProgramWorkingDirectory = DeserializeElement(root, PROG_WORKING_DIR);
            RunType type;
            try
            {
                // The parse is case-sensitive. A missing element yields Never, and an unrecognised
                // name throws ArgumentException, which is caught below as Never.
                type = (RunType)Enum.Parse(typeof(RunType), DeserializeElement(root, PROGRAM_RUN_TYPE, "Never"));
            }
            catch (ArgumentException)
            {
                type = RunType.Never;
            }
            ProgramRunType = type;
            // With Never, the stored program, arguments and working directory are discarded.
            if(type == RunType.Never)
            {
                ProgramToRun = "";
                ProgramWorkingDirectory = "";
                ProgramArguments = "";
            }

            // Takes the first Servers child. GetElementsByTagName then matches Server elements at
            // any depth below it, in document order, and each one is appended, so its list
            // position follows that order.
            var serverEls = root[SERVERS];
            if (serverEls != null)
            {
                foreach (XmlElement serverEl in serverEls.GetElementsByTagName("Server"))
                {
                    var ss = ServerSettings.ImportFromXml(serverEl);
                    if (ss != null)
                    {
                        AddServer(ss);
                    }
                }
            }
        }

        internal static bool DeserializeBoolElement(XmlElement root, string elemName, bool defVal)
        {
            var str = DeserializeElement(root, elemName);
            bool b = defVal;
            // TryParse sets b to false on failure, which is why defVal is restored; an absent
            // element keeps defVal without any parsing.
            if (str != null && !bool.TryParse(str, out b))
            {
                b = defVal;
            }
            return b;
        }

        internal static int DeserializeIntElement(XmlElement root, string elemName)
        {
            return DeserializeIntElement(root, elemName, 0);
        }

        internal static int DeserializeIntElement(XmlElement root, string elemName, int defVal)
        {
            var str = DeserializeElement(root, elemName);
            int i = defVal;
            // Same pattern as the bool helper: absent or unparsable text gives defVal, since
            // TryParse leaves 0 in i on failure.
            if (str != null && !int.TryParse(str, out i))
            {
                i = defVal;
            }
            return i;
        }

        internal static double DeserializeFloatElement(XmlElement root, string elemName)
        {
            return DeserializeFloatElement(root, elemName, 0.0);
        }

        internal static double DeserializeFloatElement(XmlElement root, string elemName, double defVal)
        {
            var str = DeserializeElement(root, elemName);
            double i = defVal;
            // Parsed with the current culture, which matches how ExportSettings formats the image
            // scale.
            if (str != null && !double.TryParse(str, out i))
            {
                i = defVal;
            }
            return i;
        }

        internal static string DeserializeElement(XmlElement root, string elemName)
        {
            return DeserializeElement(root, elemName, null);
        }

        internal static string DeserializeElement(XmlElement root, string elemName, string defVal)
        {
            // The indexer returns the first child element with that name; a present but empty
            // element gives "" rather than defVal.
            var elem = root[elemName];
            return elem == null ? defVal : elem.InnerText;
        }

        public void DeleteSettings()
        {
            // Unlike Delete, which passes this instance to the loader, this calls the loader's
            // Clear with no argument.
            Loader.Clear();
        }
    }
}
