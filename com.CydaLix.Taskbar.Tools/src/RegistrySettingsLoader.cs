/*
 * Persists Settings and their servers in the current user's registry hive, under a two-level
 * subkey path beneath Software. Every public method except Clear reaches that key through OpenKey,
 * which creates the path when writing and returns null when reading if it is absent, and each
 * disposes the key when done. Top-level values sit directly on the key, each server gets its own
 * subkey named after the server, and the Servers multi-string on the main key records their order.
 * LoadSettings also reads an older flat layout in which one server's values sit on the main key
 * itself. DeleteSettings removes values and server subkeys, while Clear removes the whole key
 * tree.
 */
using System;
using Microsoft.Win32;
using System.Net;

namespace com.CydaLix.Taskbar.Tools
{
    /// <summary>
    /// Stores settings under HKCU\Software\CydaLix\PINsafeTaskbar, with one subkey per named server.
    /// </summary>
    class RegistrySettingsLoader : SettingsLoader
    {
        #region Settings keys.
        /// <summary>
        /// ISA_PORT and PROXIED_PATH, like the DIRECT_, IIS_ and PROXIED_PORT names below, are only
        /// read and deleted for the older flat layout; SaveSettings never writes them.
        /// </summary>
        private const string ISA_PORT = "ISAPort";
        private const string PROXIED_PATH = "ProxiedPath";
        private const string USERNAME = "Username";
        private const string PERMIT_SELF_SIGNED = "PermitSelfSigned";
        private const string REMOVE_DOMAIN = "RemoveDomain";
        private const string IMAGE_LOCATION_X = "ImageLocationX";
        private const string IMAGE_LOCATION_Y = "ImageLocationY";
        private const string CLOSE_DELAY = "CloseDelay";
        private const string HELP_URL = "HelpUrl";
        private const string RESET_PIN_URL = "ResetPinUrl";
        private const string SHOW_BORDER = "ShowBorder";
        private const string IMAGE_SCALE_PERCENT = "ImageScalePercent";
        /// <summary>
        /// Name of the multi-string value on the main key whose entries are the server subkey
        /// names.
        /// </summary>
        private const string SERVERS = "Servers";
        private const string CONNECTION_TYPE = "ConnectionType";
        private const string SERVER = "Server";
        private const string PORT = "Port";
        private const string PATH = "Path";
        private const string SSL_ENABLED = "SSLEnabled";
        private const string TLS_TYPE = "TLSType";
        private const string USE_AUTOMATIC_PROXY = "UseAutomaticProxy";
        private const string PROXY_SERVER = "ProxyServer";
        private const string DIRECT_PORT = "DirectPort";
        private const string DIRECT_PATH = "DirectPath";
        private const string IIS_PORT = "IISPort";
        private const string IIS_PATH = "IISPath";
        private const string PROXIED_PORT = "ProxiedPort";
        /// <summary>
        /// CYDALIX, SOFTWARE and PINSAFE_TASKBAR make up the key path that OpenKey, GetSoftwareKey
        /// and Clear walk.
        /// </summary>
        private const string CYDALIX = "CydaLix";
        private const string SOFTWARE = "Software";
        private const string PINSAFE_TASKBAR = "PINsafeTaskbar";
        private const string PROGRAM_TO_RUN = "ProgramToRun";
        private const string PROGRAM_RUN_TYPE = "ProgramRunType";
        private const string PROGRAM_ARGUMENTS = "ProgramArguments";
        private const string PROG_WORKING_DIR = "WorkingDirectory";
        #endregion

        /// <summary>
        /// Writable mode creates any missing keys. Read mode returns null if either key is absent.
        /// The caller owns the returned key and must dispose it.
        /// </summary>
        private static RegistryKey OpenKey(bool writable)
        {
            // The returned key is its own handle, so disposing software and swivel at the end of
            // these using blocks leaves it open for the caller.
            using (var software = GetSoftwareKey(writable))
            {
                if (writable)
                {
                    if (software == null)
                    {
                        return null;
                    }
                    // CreateSubKey opens the subkey if it already exists and creates it otherwise,
                    // in both cases writable.
                    using (var swivel = software.CreateSubKey(CYDALIX))
                    {
                        return swivel != null ? swivel.CreateSubKey(PINSAFE_TASKBAR) : null;
                    }
                }
                // Read mode opens both levels read-only and creates nothing.
                using (var swivel = software.OpenSubKey(CYDALIX))
                {
                    return swivel != null ? swivel.OpenSubKey(PINSAFE_TASKBAR) : null;
                }
            }
        }

        private static RegistryKey GetSoftwareKey(bool writable)
        {
            // The writable flag is passed through, so write paths get a Software key that allows
            // CreateSubKey and DeleteSubKey.
            return Registry.CurrentUser.OpenSubKey(SOFTWARE, writable);
        }

        /// <summary>
        /// Writes the top-level values first, then one subkey per server, all through a single
        /// writable key.
        /// </summary>
        public void SaveSettings(Settings settings)
        {
            using (var key = OpenKey(true))
            {
                if (key == null)
                {
                    return;
                }
                // SetValue skips nulls, so a null property leaves whatever value was stored before
                // in place.
                SetValue(key, USERNAME, settings.Username);
                // A bool is neither int nor string, so the registry stores its ToString text,
                // "True" or "False", which is why GetBoolRegistryValue also accepts strings.
                SetValue(key, PERMIT_SELF_SIGNED, settings.PermitSelfSigned);
                SetValue(key, REMOVE_DOMAIN, settings.RemoveDomain);
                // Ints are stored as DWORDs, matching the (int) casts in LoadSettings.
                SetValue(key, IMAGE_LOCATION_X, settings.ImageLocationX);
                SetValue(key, IMAGE_LOCATION_Y, settings.ImageLocationY);
                SetValue(key, CLOSE_DELAY, settings.CloseDelay);
                SetValue(key, HELP_URL, settings.HelpUrl);
                SetValue(key, RESET_PIN_URL, settings.ResetPinUrl);
                SetValue(key, SHOW_BORDER, settings.ShowBorder);
                SetValue(key, PROGRAM_TO_RUN, settings.ProgramToRun);
                // The run type is stored by name, for example "Never", and read back with
                // Enum.Parse.
                SetValue(key, PROGRAM_RUN_TYPE, settings.ProgramRunType.ToString());
                SetValue(key, PROGRAM_ARGUMENTS, settings.ProgramArguments);
                SetValue(key, PROG_WORKING_DIR, settings.ProgramWorkingDirectory);
                // Written directly as a string percentage, so LoadSettings reads it through the
                // string branch rather than the double one.
                key.SetValue(IMAGE_SCALE_PERCENT, (settings.ImageScale*100).ToString("##0.##"));
                // ServerNames builds a new array in list order, for example servers A then B give
                // {"A", "B"}.
                var servers = settings.ServerNames;
                // Server names are stored as a REG_MULTI_SZ list; their order is the list order
                // used on load.
                SetValue(key, SERVERS, servers);
                // Enumerating Settings yields ServerSettings in list order; each is written by the
                // static overload into the key already open here.
                foreach (ServerSettings ss in settings)
                {
                    SaveServerSettings(key, ss);
                }
            }
        }

        /// <summary>
        /// Null values are skipped. Arrays are stored as multi-strings, and everything else uses
        /// the registry's default kind for the type.
        /// </summary>
        private static void SetValue(RegistryKey key, string name, object value)
        {
            // A null value writes nothing and removes nothing.
            if (value == null) return;
            // A string[] such as ServerNames takes this branch.
            if (value is Array)
            {
                key.SetValue(name, value, RegistryValueKind.MultiString);
                return;
            }
            // Without a kind, an int becomes a DWORD, a string a REG_SZ, and other objects such as
            // bools or enums their ToString text.
            key.SetValue(name, value);
        }

        /// <summary>
        /// Fills the given object from its own subkey; if the main key or that subkey is absent the
        /// object keeps its current values.
        /// </summary>
        public void LoadServerSettings(ServerSettings serverSet)
        {
            using (var key = OpenKey(false))
            {
                if (key == null)
                {
                    return;
                }
                LoadServerSettings(key, serverSet);
            }
        }

        /// <summary>
        /// Only this server's subkey is written; the Servers list on the main key is not changed,
        /// so LoadSettings lists the server only after SaveSettings records its name.
        /// </summary>
        public void SaveServerSettings(ServerSettings serverSet)
        {
            using (var key = OpenKey(true))
            {
                SaveServerSettings(key, serverSet);
            }
        }

        /// <summary>
        /// Settings.ImageLocationX's setter calls this on the loader from SettingsLoaderFactory, so
        /// every assignment, including the one in LoadSettings, writes one DWORD at once.
        /// </summary>
        public void UpdateImageLocationX(int value)
        {
            using (var key = OpenKey(true))
            {
                if (key == null)
                {
                    return;
                }
                key.SetValue(IMAGE_LOCATION_X, value);
            }
        }

        /// <summary>
        /// Called from the Settings.ImageLocationY setter in the same way as UpdateImageLocationX.
        /// </summary>
        public void UpdateImageLocationY(int value)
        {
            using (var key = OpenKey(true))
            {
                key.SetValue(IMAGE_LOCATION_Y, value);
            }
        }

        /// <summary>
        /// Removes the taskbar key, then removes the CydaLix key too if nothing else is left under
        /// it.
        /// </summary>
        public void Clear()
        {
            // The null-conditional open means a missing Software key leaves swivel null and the
            // method returns.
            using (var software = GetSoftwareKey(true))
            using (var swivel = software?.OpenSubKey(CYDALIX, true))
            {
                if (swivel == null)
                {
                    return;
                }
                // Passing false makes a missing taskbar key not an error.
                swivel.DeleteSubKeyTree(PINSAFE_TASKBAR, false);
                // Measured after the deletion, so only other programs' subkeys or values keep the
                // intermediate key alive.
                var empty = swivel.SubKeyCount == 0 && swivel.ValueCount == 0;
                // Closed before the parent deletes it.
                swivel.Close();
                if(empty)
                {
                    // Reached only when empty was true, so DeleteSubKey, which refuses keys that
                    // have children, finds none.
                    software.DeleteSubKey(CYDALIX);
                }
            }
        }

        /// <summary>
        /// CreateSubKey opens or creates the subkey named by serverSet.Name beneath the main key.
        /// </summary>
        private static void SaveServerSettings(RegistryKey key, ServerSettings serverSet)
        {
            using (var serverKey = key.CreateSubKey(serverSet.Name))
            {
                if (serverKey == null)
                {
                    return;
                }
                // The enum is stored by its name, which is why loading also accepts non-integer
                // values.
                serverKey.SetValue(CONNECTION_TYPE, serverSet.ConnectionType);
                serverKey.SetValue(SERVER, serverSet.Server);
                // The older flat layout may hold no port or path for its connection type.
                serverKey.SetValue(PORT, serverSet.Port ?? "");
                serverKey.SetValue(PATH, serverSet.Path ?? "");
                // Bools are stored as DWORD 1 or 0 so the (int) casts in LoadServerSettings read
                // them back.
                serverKey.SetValue(SSL_ENABLED, serverSet.SslEnabled ? 1 : 0);
                // The TLS type goes in by name, for example "Tls12", and comes back through
                // Enum.TryParse.
                serverKey.SetValue(TLS_TYPE, serverSet.TlsType.ToString());
                serverKey.SetValue(USE_AUTOMATIC_PROXY, serverSet.UseAutomaticProxy ? 1 : 0);
                // A proxy is kept only when manual proxy is chosen and one is set.
                if (!serverSet.UseAutomaticProxy && serverSet.Proxy != null)
                {
                    serverKey.SetValue(PROXY_SERVER, serverSet.Proxy);
                }
                else
                {
                    // Clears any proxy left from an earlier save; false means a missing value is
                    // not an error.
                    serverKey.DeleteValue(PROXY_SERVER, false);
                }
            }

        }

        /// <summary>
        /// Reads the top-level values, then either the flat single-server layout or one subkey per
        /// listed server; with no key at all the Settings object is left untouched.
        /// </summary>
        public void LoadSettings(Settings settings)
        {
            using (var key = OpenKey(false))
            {
                if (key == null)
                {
                    return;
                }
                // Missing string values load as "" rather than null.
                settings.Username = (string)key.GetValue(USERNAME, "");
                // Clears the server list before reloading so servers are not duplicated; this runs
                // only when the key exists.
                settings.Clear();
                // Both flags default to true when absent or unreadable.
                settings.PermitSelfSigned = GetBoolRegistryValue(key, PERMIT_SELF_SIGNED, true);
                settings.RemoveDomain = GetBoolRegistryValue(key, REMOVE_DOMAIN, true);
                // -1 is the position used when no location has been saved.
                settings.ImageLocationX = (int)key.GetValue(IMAGE_LOCATION_X, -1);
                settings.ImageLocationY = (int)key.GetValue(IMAGE_LOCATION_Y, -1);
                // A missing close delay defaults to 120.
                settings.CloseDelay = (int)key.GetValue(CLOSE_DELAY, 120);
                settings.HelpUrl = (string)key.GetValue(HELP_URL, "");
                settings.ResetPinUrl = (string)key.GetValue(RESET_PIN_URL, "");
                settings.ShowBorder = GetBoolRegistryValue(key, SHOW_BORDER, true);
                settings.ProgramToRun = (string)key.GetValue(PROGRAM_TO_RUN, "");
                settings.ProgramArguments = (string)key.GetValue(PROGRAM_ARGUMENTS, "");
                settings.ProgramWorkingDirectory = (string)key.GetValue(PROG_WORKING_DIR, "");
                RunType type;
                try
                {
                    // Enum.Parse here is case-sensitive; an empty or unknown name throws
                    // ArgumentException, which the catch turns into Never.
                    type = (RunType)Enum.Parse(typeof(RunType), (string)key.GetValue(PROGRAM_RUN_TYPE, "Never"));
                }
                catch (ArgumentException)
                {
                    type = RunType.Never;
                }
                settings.ProgramRunType = type;
                // With Never, any stored program, arguments and directory are dropped from the
                // loaded settings.
                if (type == RunType.Never)
                {
                    settings.ProgramToRun = "";
                    settings.ProgramWorkingDirectory = "";
                    settings.ProgramArguments = "";
                }
                // The default is a boxed double, so a missing value takes the double branch: 100.0
                // / 100.0 gives scale 1.0.
                object imageScale = key.GetValue(IMAGE_SCALE_PERCENT, 100.0);
                if (imageScale == null)
                {
                    settings.ImageScale = 1.0;
                }
                else if (imageScale is double)
                {
                    settings.ImageScale = ((double)imageScale)/100.0;
                }
                else
                {
                    double imageScaleDouble;
                    // A REG_SZ "125" parses to 125 and gives scale 1.25; a DWORD also reaches this
                    // branch and is parsed from its text.
                    if (double.TryParse(imageScale.ToString(), out imageScaleDouble))
                    {
                        // The same 10 to 500 bounds as XML import.
                        if (imageScaleDouble >= 10.0 && imageScaleDouble <= 500.0)
                        {
                            settings.ImageScale = imageScaleDouble / 100.0;
                        }
                        else
                        {
                            settings.ImageScale = 1.0;
                        }
                    }
                    else
                    {
                        settings.ImageScale = 1.0;
                    }
                }

                // With no Servers list, this is the older flat layout, where one server's values
                // sit directly on the main key and ports and paths are held per connection type.
                var servers = (string[])key.GetValue(SERVERS, null);
                ServerSettings ss;
                // An empty list is treated the same as a missing one.
                if (servers == null || servers.Length == 0)
                {
                    // The single flat-layout server is always named "default".
                    ss = new ServerSettings("default");
                    // A missing value yields the int 0, cast to whichever ServerType has that
                    // value.
                    object connectionType = key.GetValue(CONNECTION_TYPE, 0);
                    if (connectionType == null)
                    {
                        ss.ConnectionType = ServerType.Direct;
                    }
                    else if (connectionType is int)
                    {
                        ss.ConnectionType = (ServerType)((int)connectionType);
                    }
                    else
                    {
                        // Parsed by name ignoring case; an unknown name throws out of
                        // LoadSettings.
                        ss.ConnectionType = (ServerType)Enum.Parse(typeof(ServerType), connectionType.ToString(), true);
                    }
                    ss.Server = (string)key.GetValue(SERVER, "");
                    // Only the port and path stored for the chosen type are read; for example IIS
                    // reads IISPort and IISPath. ISA reads no path, so Path keeps the
                    // constructor's value, and a missing port or path becomes null.
                    switch (ss.ConnectionType)
                    {
                        case ServerType.Direct:
                            ss.Port = (string)key.GetValue(DIRECT_PORT);
                            ss.Path = (string)key.GetValue(DIRECT_PATH);
                            break;
                        case ServerType.IIS:
                            ss.Port = (string)key.GetValue(IIS_PORT);
                            ss.Path = (string)key.GetValue(IIS_PATH);
                            break;
                        case ServerType.ISA:
                            ss.Port = (string)key.GetValue(ISA_PORT);
                            break;
                        case ServerType.Proxied:
                            ss.Port = (string)key.GetValue(PROXIED_PORT);
                            ss.Path = (string)key.GetValue(PROXIED_PATH);
                            break;
                    }
                    // SSL is on by default in the older layout; a value that is not a DWORD makes
                    // the cast throw.
                    ss.SslEnabled = ((int)key.GetValue(SSL_ENABLED, 1)) == 1;
                    // Returns after the one server, so the per-server loop below runs only for the
                    // listed layout.
                    settings.AddServer(ss);
                    return;
                }
                // Servers are added in list order, so each Index matches its position; a listed
                // name with no subkey still adds a server with constructor defaults.
                foreach (var server in servers)
                {
                    ss = new ServerSettings(server);
                    LoadServerSettings(key, ss);
                    settings.AddServer(ss);
                }
            }
        }

        /// <summary>
        /// Accepts a DWORD, where any non-zero value is true, or a "True"/"False" string; anything
        /// else gives defVal.
        /// </summary>
        private static bool GetBoolRegistryValue(RegistryKey key, string keyName, bool defVal)
        {
            // Used for the top-level flags, which SaveSettings writes as "True"/"False" strings.
            bool val;
            var obj = key.GetValue(keyName);
            if (obj == null)
            {
                val = defVal;
            }
            else if (obj is int)
            {
                // For example a DWORD of 2 reads as true.
                val = (int)obj != 0;
            }
            else
            {
                // bool.TryParse ignores case, so "false" works, while "yes" or "1" as a string
                // falls back to defVal.
                if (!bool.TryParse(obj.ToString(), out val))
                {
                    val = defVal;
                }
            }
            return val;
        }

        private static void LoadServerSettings(RegistryKey key, ServerSettings serverSet)
        {
            // Opened read-only; a missing subkey leaves serverSet unchanged.
            using (var serverKey = key.OpenSubKey(serverSet.Name))
            {
                if (serverKey == null)
                {
                    return;
                }
                // An integer is cast straight to the enum without a range check; any other value
                // is parsed by name, ignoring case, and throws if unknown.
                var type = serverKey.GetValue(CONNECTION_TYPE, 0);
                if (type == null)
                {
                    serverSet.ConnectionType = ServerType.Direct;
                }
                else if (type is int)
                {
                    serverSet.ConnectionType = (ServerType)((int)type);
                }
                else
                {
                    serverSet.ConnectionType = (ServerType) Enum.Parse(typeof (ServerType), type.ToString(), true);
                }
                // Missing server, port or path values load as "", unlike the flat layout's null
                // port and path.
                serverSet.Server = (string)serverKey.GetValue(SERVER, "");
                serverSet.Port = (string)serverKey.GetValue(PORT, "");
                serverSet.Path = (string)serverKey.GetValue(PATH, "");
                // SSL defaults to on when absent, and only the value 1 counts as on, so a DWORD of
                // 2 reads as off.
                serverSet.SslEnabled = ((int)serverKey.GetValue(SSL_ENABLED, 1)) == 1;
                if (serverSet.SslEnabled)
                {
                    SecurityProtocolType tlsType;
                    // A missing value gives "", which fails to parse and falls to SystemDefault;
                    // this TryParse overload is case-sensitive.
                    if (Enum.TryParse((String) serverKey.GetValue(TLS_TYPE, ""), out tlsType))
                    {
                        serverSet.TlsType = tlsType;
                    }
                    else
                    {
                        serverSet.TlsType = System.Net.SecurityProtocolType.SystemDefault;
                    }
                }
                else
                {
                    serverSet.TlsType = System.Net.SecurityProtocolType.SystemDefault;
                }
                // Automatic proxy defaults to on when the value is absent.
                serverSet.UseAutomaticProxy = ((int)serverKey.GetValue(USE_AUTOMATIC_PROXY, 1)) == 1;
                // Automatic proxy takes precedence; any stored proxy value is ignored.
                if (serverSet.UseAutomaticProxy)
                {
                    serverSet.Proxy = null;
                    return;
                }
                serverSet.Proxy = (string)serverKey.GetValue(PROXY_SERVER, null);
                // An empty stored proxy becomes null, so NoProxy reports no proxy.
                if ("".Equals(serverSet.Proxy))
                {
                    serverSet.Proxy = null;
                }
            }
        }

        /// <summary>
        /// Removes the known values for both the listed-server layout and the older flat layout;
        /// a value that is absent is skipped.
        /// </summary>
        public void DeleteSettings(Settings settings)
        {
            // The in-memory server list is emptied first, whatever happens to the registry
            // afterwards.
            using (var key = OpenKey(true))
            {
                settings.Clear();
                // Only Username and PermitSelfSigned are removed among the top-level values; false
                // means an absent value is skipped.
                key.DeleteValue(USERNAME, false);
                key.DeleteValue(PERMIT_SELF_SIGNED, false);
            
                // The server names are read before their value is deleted so their subkeys can
                // still be found.
                var servers = (string[])key.GetValue(SERVERS, null);
                key.DeleteValue(SERVERS, false);
                // No list means the flat layout, whose per-type ports and paths are removed
                // instead of subkeys.
                if (servers == null || servers.Length == 0)
                {
                    key.DeleteValue(CONNECTION_TYPE, false);
                    key.DeleteValue(SERVER, false);
                    key.DeleteValue(DIRECT_PORT, false);
                    key.DeleteValue(DIRECT_PATH, false);
                    key.DeleteValue(IIS_PORT, false);
                    key.DeleteValue(IIS_PATH, false);
                    key.DeleteValue(ISA_PORT, false);
                    key.DeleteValue(PROXIED_PORT, false);
                    key.DeleteValue(PROXIED_PATH, false);
                    key.DeleteValue(SSL_ENABLED, false);
                    return;
                }
                // Each listed name is deleted as a subkey in list order.
                foreach (string server in servers)
                {
                    // Throws if a listed server subkey has child keys or is missing.
                    key.DeleteSubKey(server);
                }
            }
        }
    }
}
