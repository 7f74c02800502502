/*
 * Holds one server's connection settings and builds request URLs from them. Url joins scheme,
 * host, port and, except for ISA, the path; ImageUrl, IndexUrl and StringRequestUrl then append a
 * suffix chosen by ConnectionType. ExportToXml writes the settings as a Server element under a
 * given parent, and ImportFromXml rebuilds an instance from such an element, applying defaults for
 * missing children. Settings in the same namespace supplies the element helpers both directions
 * use, and it keeps Index in step with each server's position in its list.
 */
using System;
using System.Globalization;
using System.Xml;

namespace com.CydaLix.Taskbar.Tools
{
    public class ServerSettings
    {
        public ServerSettings(string name)
        {
            Name = name;
            ConnectionType = ServerType.Direct;
            Server = "localhost";
            Port = "8080";
            Path = "pinsafe";
            SslEnabled = false;
            UseAutomaticProxy = true;
            Proxy = null;
            TlsType = System.Net.SecurityProtocolType.SystemDefault;
        }

        public ServerType ConnectionType { get; set; }

        public string Server { get; set; }

        public string Port { get; set; }

        public string Path { get; set; }

        public bool SslEnabled { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Position in the owning Settings list; Settings assigns and renumbers it, and uses it to
        /// locate the entry when renaming.
        /// </summary>
        public int Index { get; set; }
        
        public System.Net.SecurityProtocolType TlsType { get; set; }

        public override string ToString()
        {
            return Name + ": " + Url;
        }
            
        public string Url
        {
            get
            {
                var str = (SslEnabled ? "https://" : "http://") + Server + ":" + Port;

                if (ConnectionType != ServerType.ISA)
                {
                    str += "/" + Path;
                }
                return str;
            }
        }

        public string ImageUrl
        {
            get
            {
                string str = Url;
                // A ConnectionType outside these three cases gets no suffix, and the base Url is
                // returned.
                switch (ConnectionType)
                {
                    case ServerType.Direct:
                        str += "/SCImage";
                        break;

                    case ServerType.IIS:
                        str += "/image.asp";
                        break;

                    case ServerType.ISA:
                        str += "/PINsafeISAFilter.dll";
                        break;
                }
                return str;
            }
        }

        public string IndexUrl
        {
            get
            {
                string str = Url;
                // Non-Direct types get the bare Url, the same value StringRequestUrl returns for
                // them.
                if (ConnectionType == ServerType.Direct)
                {
                    str += "/DCIndexImage";
                }
                return str;
            }
        }

        public string StringRequestUrl
        {
            get
            {
                string str = Url;
                if (ConnectionType == ServerType.Direct)
                {
                    str += "/DCMessage";
                }
                return str;
            }
        }

        public bool UseAutomaticProxy { get; set; }

        public bool NoProxy
        {
            get { return Proxy == null; }
        }

        public string Proxy { get; set; }

        public void ExportToXml(XmlElement root)
        {
            if (root.OwnerDocument == null) return;
            var serverElem = root.OwnerDocument.CreateElement("Server");

            Settings.SerializeElement(serverElem, "ConnectionType", ConnectionType);
            Settings.SerializeElement(serverElem, "ServerIP", Server);
            Settings.SerializeElement(serverElem, "Port", Port);
            Settings.SerializeElement(serverElem, "Path", Path);
            Settings.SerializeElement(serverElem, "SslEnabled", SslEnabled);
            Settings.SerializeElement(serverElem, "TLSType", TlsType);
            Settings.SerializeElement(serverElem, "UseAutomaticProxy", UseAutomaticProxy);
            // The proxy is written only when it is actually used, which matches the import below,
            // where it is discarded under automatic proxy anyway.
            if (!UseAutomaticProxy && Proxy != null)
            {
                Settings.SerializeElement(serverElem, "ProxyServer", Proxy);
            }

            serverElem.SetAttribute("Name", Name);
            // ImportFromXml reads Order back, but Settings.AddServer then overwrites Index with
            // the server's position.
            serverElem.SetAttribute("Order", Index.ToString(CultureInfo.InvariantCulture));
            root.AppendChild(serverElem);
        }

        public static ServerSettings ImportFromXml(XmlElement serverElem)
        {
            // The initializer replaces the constructor defaults, so a missing ServerIP or Path
            // becomes "" rather than localhost or pinsafe; ConnectionType is parsed ignoring case,
            // which matches the enum name that ToString wrote.
            var ss = new ServerSettings(serverElem.GetAttribute("Name"))
            {
                ConnectionType = (ServerType) Enum.Parse(typeof (ServerType), Settings.DeserializeElement(serverElem, "ConnectionType"), true),
                Server = Settings.DeserializeElement(serverElem, "ServerIP", ""),
                Port = Settings.DeserializeElement(serverElem, "Port", "8080"),
                Path = Settings.DeserializeElement(serverElem, "Path", ""),
                SslEnabled = Settings.DeserializeBoolElement(serverElem, "SslEnabled", false),
                UseAutomaticProxy = Settings.DeserializeBoolElement(serverElem, "UseAutomaticProxy", true),
                Proxy = Settings.DeserializeElement(serverElem, "ProxyServer", null)
            };
            
            // TLSType is honoured only when SSL is on; otherwise, or if the stored name does not
            // parse, SystemDefault is used.
            if (ss.SslEnabled)
            {
                System.Net.SecurityProtocolType tlsType;
                if (Enum.TryParse(Settings.DeserializeElement(serverElem, "TLSType", ""), out tlsType))
                {
                    ss.TlsType = tlsType;
                }
                else
                {
                    ss.TlsType = System.Net.SecurityProtocolType.SystemDefault;
                }
            }
            else
            {
                ss.TlsType = System.Net.SecurityProtocolType.SystemDefault;
            }

            // An empty proxy or automatic mode leaves Proxy null, so NoProxy reports true.
            if ("".Equals(ss.Proxy) || ss.UseAutomaticProxy)
            {
                ss.Proxy = null;
            }

            ss.Index = int.Parse(serverElem.GetAttribute("Order"));
            return ss;
        }
    }
}
