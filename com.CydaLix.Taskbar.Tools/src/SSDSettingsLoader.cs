/*
 * Fetches a server's connection details from a remote settings service as XML and copies them into
 * a ServerSettings object. LoadServerSettings calls GetSettings to download and parse the
 * document, then checks the response code and reads the SSDetails children one at a time. Any
 * failure along the way returns false instead of throwing. Fields whose elements are absent keep
 * the value the caller's object already held.
 */
using System.Xml;
using System.Net;
using System.IO;
using System;
using System.Configuration;

namespace com.CydaLix.Taskbar.Tools
{
    public class SSDSettingsLoader
    {
        private const string SSD_SERVER = "https://settings.example/ssdserver/getServerDetails?id=";
        private const string CONTEXT_ELEM = "connectionType";
        private const string RESPONSE_CODE_ELEM = "responseCode";
        private const string SS_DETAILS_ELEM = "SSDetails";
        private const string SERVER_ELEM = "hostname";
        private const string SSL_ELEM = "usingSSL";
        private const string PORT_ELEM = "port";
        // The service's address: the SSDServer appSetting of the program's .config, else SSD_SERVER.
        private static readonly string SsdServer = ConfigurationManager.AppSettings["SSDServer"] ?? SSD_SERVER;

        /// <summary>
        /// Returns true only when a document with an SSDetails element was received, so true does
        /// not mean every field was set.
        /// </summary>
        public bool LoadServerSettings(string serverId, ServerSettings serverSet)
        {
            if (string.IsNullOrEmpty(serverId) || serverSet == null)
            {
                return false;
            }
            //get response from ssd
            XmlDocument doc = GetSettings(serverId);
            // GetSettings returns null on any download or parse failure, so both null cases here
            // end in false.
            XmlElement docElement = doc == null ? null : doc.DocumentElement;

            if (docElement == null)
            {
                return false;
            }

            //check response code is 0
            XmlElement responseElement = docElement[RESPONSE_CODE_ELEM];
            // A missing responseCode is accepted, but one that is present must read "0" after
            // trimming: " 0 " passes and "1" fails.
            if ((responseElement != null) && ("0" != responseElement.InnerText.Trim()))
            {
                return false;
            }

            //get ss details
            XmlElement ssdElement = docElement[SS_DETAILS_ELEM];
            if (ssdElement == null)
            {
                return false;
            }

            //set server details
            XmlElement serverElement = ssdElement[SERVER_ELEM];
            if (serverElement != null)
            {
                serverSet.Server = serverElement.InnerText;
            }

            XmlElement sslElement = ssdElement[SSL_ELEM];
            if (sslElement != null)
            {
                // Only the text YES, in any letter case, sets true: "yes" gives true, while "true"
                // or " YES " give false.
                serverSet.SslEnabled = (0 == String.Compare("YES", sslElement.InnerText, StringComparison.OrdinalIgnoreCase));
            }

            XmlElement portElement = ssdElement[PORT_ELEM];
            if (portElement != null)
            {
                // Port is kept as the element's raw text and is not parsed as a number.
                serverSet.Port = portElement.InnerText;
            }

            XmlElement contextElement = ssdElement[CONTEXT_ELEM];
            if (contextElement != null)
            {
                serverSet.Path = contextElement.InnerText;
            }
         
            return true;
        }

        private static XmlDocument GetSettings(string serverId)
        {
            try
            {
                using (WebClient client = new WebClient())
                using (Stream responseStream = client.OpenRead(SsdServer + serverId))
                {
                    if (responseStream == null)
                    {
                        return null;
                    }
                    XmlDocument externalServerSettings = new XmlDocument();
                    externalServerSettings.Load(responseStream);
                    return externalServerSettings;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
