/*
 * Main reads one command-line switch and either runs a one-shot window (list servers, show a
 * security string, export, import, clear stored settings, help) or starts the tray application.
 * The tray path takes a named mutex so a second copy stops with a warning, builds a SwivelTaskbar
 * form whose notify icon and context menu drive the rest, and runs an ApplicationContext that has
 * no main form. Settings come from CheckSettings, which tries stored settings, then a settings
 * file beside the executable, then the Windows account name. The image menu handlers, and a
 * double-click on the icon, go through GetImageItem, which fills the SecurityString instance and
 * shows it modally.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Security.Principal;
using com.CydaLix.Taskbar.Tools;
using com.CydaLix.Taskbar.Properties;

namespace com.CydaLix.Taskbar
{
	/// <summary>
	/// The program's entry point, and the form that holds its tray icon and menu.
	/// </summary>
	public class SwivelTaskbar : Form
	{
		/// <summary>
		/// File name that CheckSettings looks for in the executable's directory and that the export
		/// dialog proposes.
		/// </summary>
		const string DEFAULT_SETTINGS_FILE = "SwivelSettings.xml";
		
	    private NotifyIcon notifyIcon;
        private ContextMenu contextMenu;
        private MenuItem getImageItem;
		private MenuItem settingsItem;
		private MenuItem exitItem;
		private System.Windows.Forms.Timer settingsTimer;
		private IContainer components;
		/// <summary>
		/// Created with the name "SwivelTaskbar" and owned by the tray instance, so a later start
		/// finds it already existing and quits.
		/// </summary>
		private static Mutex mutex;

		/// <summary>
		/// Static so that ExitItemClick can dispose the form and end the message loop that
		/// StartTaskbar started.
		/// </summary>
		private static SwivelTaskbar taskbar;
		private static ApplicationContext context;
		/// <summary>
		/// Handed to SettingsForm and ServersForm; UpdateMenu rebuilds the server submenu from it.
		/// </summary>
		private readonly Settings settings;
		/// <summary>
		/// Created on first use and kept, so later clicks bring back the same settings window.
		/// </summary>
		private SettingsForm setForm;
		private MenuItem settingsSeparator;
		private MenuItem mnuHelp;
		private MenuItem helpSeparator;
		private MenuItem mnuAbout;
		private MenuItem exitSeparator;
		private MenuItem mnuGetIndex;
		private MenuItem mnuGetMessage;
		private MenuItem imageSeparator;

	    public SwivelTaskbar(Settings settings)
		{
			// The menu items must exist and settings must be assigned before UpdateMenu reads
			// both.
			InitializeComponent();
			this.settings = settings;
			UpdateMenu();
		}
		

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support  do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SwivelTaskbar));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.getImageItem = new System.Windows.Forms.MenuItem();
            this.mnuGetIndex = new System.Windows.Forms.MenuItem();
            this.mnuGetMessage = new System.Windows.Forms.MenuItem();
            this.imageSeparator = new System.Windows.Forms.MenuItem();
            this.settingsItem = new System.Windows.Forms.MenuItem();
            this.settingsSeparator = new System.Windows.Forms.MenuItem();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.helpSeparator = new System.Windows.Forms.MenuItem();
            this.mnuAbout = new System.Windows.Forms.MenuItem();
            this.exitSeparator = new System.Windows.Forms.MenuItem();
            this.exitItem = new System.Windows.Forms.MenuItem();
            this.settingsTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            //
            // notifyIcon
            //
            this.notifyIcon.ContextMenu = this.contextMenu;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "PINsafe Taskbar";
            this.notifyIcon.Visible = true;
            this.notifyIcon.DoubleClick += new System.EventHandler(this.NotifyIconDoubleClick);
            //
            // contextMenu
            //
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.getImageItem,
            this.mnuGetIndex,
            this.mnuGetMessage,
            this.imageSeparator,
            this.settingsItem,
            this.settingsSeparator,
            this.mnuHelp,
            this.helpSeparator,
            this.mnuAbout,
            this.exitSeparator,
            this.exitItem});
            //
            // getImageItem
            //
            this.getImageItem.DefaultItem = true;
            this.getImageItem.Index = 0;
            this.getImageItem.Text = "Get Image...";
            this.getImageItem.Click += new System.EventHandler(this.GetImageItemClick);
            //
            // mnuGetIndex
            //
            this.mnuGetIndex.Index = 1;
            this.mnuGetIndex.Text = "Get String Index";
            this.mnuGetIndex.Click += new System.EventHandler(this.MnuGetIndexClick);
            //
            // mnuGetMessage
            //
            this.mnuGetMessage.Index = 2;
            this.mnuGetMessage.Text = "Request Security String";
            this.mnuGetMessage.Click += new System.EventHandler(this.MnuGetMessageClick);
            //
            // imageSeparator
            //
            this.imageSeparator.Index = 3;
            this.imageSeparator.Text = "-";
            //
            // settingsItem
            //
            this.settingsItem.Index = 4;
            this.settingsItem.Text = "Server Settings...";
            this.settingsItem.Click += new System.EventHandler(this.SettingsItemClick);
            //
            // settingsSeparator
            //
            this.settingsSeparator.Index = 5;
            this.settingsSeparator.Text = "-";
            //
            // mnuHelp
            //
            this.mnuHelp.Index = 6;
            this.mnuHelp.Text = "Command line options...";
            this.mnuHelp.Click += new System.EventHandler(this.MnuHelpClick);
            //
            // helpSeparator
            //
            this.helpSeparator.Index = 7;
            this.helpSeparator.Text = "-";
            //
            // mnuAbout
            //
            this.mnuAbout.Index = 8;
            this.mnuAbout.Text = "About SwivelTaskbar...";
            this.mnuAbout.Click += new System.EventHandler(this.MnuAboutClick);
            //
            // exitSeparator
            //
            this.exitSeparator.Index = 9;
            this.exitSeparator.Text = "-";
            //
            // exitItem
            //
            this.exitItem.Index = 10;
            this.exitItem.Text = "Exit";
            this.exitItem.Click += new System.EventHandler(this.ExitItemClick);
            //
            // settingsTimer
            //
            this.settingsTimer.Enabled = true;
            this.settingsTimer.Tick += new System.EventHandler(this.SettingsTimerTick);
            //
            // SwivelTaskbar
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SwivelTaskbar";
            this.Text = "SwivelTaskbar";
            this.ResumeLayout(false);

		}
		#endregion
		
		#region Entry Point

		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.DoEvents();
			// Any argument turns the tray off, except the 'n' switch, which turns it back on.
			bool startTaskbar = true;
			bool useRegistry = true;
			if( args.Length > 0 )
			{
                startTaskbar = false;
                string arg = args[0];
                // Only the first letter picks the mode, after one optional '-' or '/' prefix, so
                // "/Export", "-e" and "e" all select export.
                char c = Char.ToLower(arg[0]);
                if (c == '-' || c == '/')
                {
                    if (arg.Length > 1)
                        c = Char.ToLower(arg[1]);
                }

                string filename = null;
				switch( c )
				{
					// CheckSettings runs here for its side effect: when nothing is stored, it
					// imports the file beside the executable and saves it; the returned settings
					// are not used.
					case 'l':
						CheckSettings(true);
						ShowServers();
						break;
					
					case 's':
						string server = "";
						string username = null;
						// Up to three more arguments are read; "s=..." or "u=..." sets the server
						// or username by the first letter of the name, and "noreg" skips stored
						// settings. A bare first word is the username; a bare second word is the
						// server, or the username when "noreg" came first; a bare third word is
						// the server. For example, "-s alice srv1" gives username alice and server
						// srv1, while "-s noreg alice" gives no registry and username alice.
						if( args.Length > 1 )
						{
					        string arg1 = args[1];
					        string arg2 = args.Length > 2 ? args[2] : null;
					        string arg3 = args.Length > 3 ? args[3] : null;
                            
					        int i = arg1.IndexOf('=');
						    // The test is i > 0, so a word starting with '=' counts as a bare
						    // word, not as a pair.
						    if( i > 0 )
						    {
							    string name = arg1.Substring(0, i);
						        string value = arg1.Substring(i + 1);
							    if( Char.ToLower(name[0]) == 's' )
							        server = value;
							    else if( Char.ToLower(name[0]) == 'u' )
							        username = value;
						    }
						    else if( String.Compare(arg1, "noreg", StringComparison.OrdinalIgnoreCase) == 0)
						        useRegistry = false;
						    else username = arg1;
					        
                            if( arg2 != null )
						    {
						        i = arg2.IndexOf('=');
						        if( i > 0 )
						        {
						            string name = arg2.Substring(0, i);
						            string value = arg2.Substring(i + 1);
						            switch( Char.ToLower(name[0]) )
						            {
							            case 's': server = value; break;
							            case 'u': username = value; break;
						            }
						        }
						        else if( String.Compare(arg2, "noreg", StringComparison.OrdinalIgnoreCase) == 0)
                                    useRegistry = false;
						        else if( !useRegistry ) username = arg2;
						        else server = arg2;
						    }

						    if( arg3 != null )
						    {
						        i = arg3.IndexOf('=');
						        if( i > 0 )
						        {
							        string name = arg3.Substring(0, i);
							        string value = arg3.Substring(i + 1);
							        switch( Char.ToLower(name[0]) )
							        {
								        case 's': server = value; break;
								        case 'u': username = value; break;
							        }
						        }
						        else if( String.Compare(arg3, "noreg", StringComparison.OrdinalIgnoreCase) == 0)
						            useRegistry = false;
						        else server = arg3;
						    }
						}
						// CheckSettings returns null when importing the file fails, and ShowString
						// then loads the stored settings itself.
						ShowString(CheckSettings(useRegistry), server, username);
						break;

					case 'e':
						if( args.Length > 1 ) filename = args[1];
						// With no file name, a save dialog asks where to write the stored
						// settings.
						if( filename == null ) ExportSettings();
						else ExportSettings(filename);
						break;

					case 'i':
						if( args.Length > 1 ) filename = args[1];
						// The null-conditional Save skips saving when the dialog is cancelled or
						// the import fails; a "sid=" argument loads server settings by id instead
						// of from a file.
						if( filename == null ) ImportSettings()?.Save();
						else if( filename.StartsWith("sid=", StringComparison.OrdinalIgnoreCase) )
                            LoadFromSSD(filename.Substring(4));
						else ImportSettings(filename)?.Save();
                        break;

					case 'c':
						ClearRegistry();
						break;

                    // Runs the tray application without reading or writing stored settings.
                    case 'n':
                        useRegistry = false;
                        startTaskbar = true;
                        break;

					default:
						ShowOptions();
						break;
				}
			}
			
			if( startTaskbar )
			{
                bool res;
                // With initiallyOwned true, res comes back false when a mutex of this name already
                // exists, which means another instance holds it.
                mutex = new Mutex(true, "SwivelTaskbar", out res);
                if (!res)
                {
                    MessageBox.Show(Resources.Already_Running, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // A failed import yields null, so an empty Settings is used; the tray then starts
                // unconfigured, and the startup timer opens the settings window.
                StartTaskbar(CheckSettings(useRegistry) ?? new Settings());
			}
			GC.KeepAlive(mutex);
		}
		#endregion

	    /// <summary>
	    /// Returns null when the dialog is cancelled or the import fails, so callers must check for
	    /// null.
	    /// </summary>
	    internal static Settings ImportSettings()
	    {
	        var openFile = new OpenFileDialog
	                           {
	                               Filter = Resources.XML_Filter,
	                               InitialDirectory = Path.GetDirectoryName(Application.ExecutablePath),
	                               FileName = "PINsafeSettings.xml"
	                           };

            if (openFile.ShowDialog() == DialogResult.OK)
                return ImportSettings(openFile.FileName);
	        return null;
	    }

		/// <summary>
		/// Order: stored settings (only when usereg), then the file beside the executable if still
		/// unconfigured, saved back only when usereg, then the Windows account as username. May
		/// return null when that file fails to import.
		/// </summary>
		private static Settings CheckSettings(bool usereg)
		{
		    var settings = new Settings();
            if( usereg ) settings.Load();
		    
            if( !settings.Configured )
            {
                string autofile = Application.ExecutablePath;
                // Keeps the directory including its trailing separator, so "dir\app.exe" becomes
                // "dir\" followed by the default file name.
                autofile = autofile.Substring(0, autofile.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                autofile += DEFAULT_SETTINGS_FILE;
                if( File.Exists(autofile) )
                {
                    settings = ImportSettings(autofile);
                    if( settings != null && usereg )
                        settings.Save();
                }
            }

            if( settings != null && String.IsNullOrEmpty(settings.Username) )
            {
                var identity = WindowsIdentity.GetCurrent();
                if (identity != null)
                {
                    var un = identity.Name;
                    // With RemoveDomain, text up to the last backslash is dropped: "DOMAIN\bob"
                    // becomes "bob".
                    if( settings.RemoveDomain )
                    {
                        int i = un.LastIndexOf('\\');
                        if( i >= 0 ) un = un.Substring(i + 1);
                    }
                    settings.Username = un;
                }
            }
            return settings;
        }

		private static void ClearRegistry()
		{
			var settings = new Settings();
			settings.DeleteSettings();
		}

		/// <summary>
		/// Any exception is reported in a message box and turned into a null result.
		/// </summary>
		private static Settings ImportSettings(string filename)
		{
			try
			{
			    return Settings.ImportSettings(filename);
			}
			catch(Exception)
			{
				MessageBox.Show(Resources.Import_Failed, Resources.Import_Failed_Title, 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return null;
		}

        /// <summary>
        /// Builds fresh settings with one server named "default" and saves them only when the
        /// loader reports success.
        /// </summary>
        private static void LoadFromSSD(string serverId)
        {
            var settings = new Settings();
            ServerSettings server = settings.AddServer("default");
            if( new SSDSettingsLoader().LoadServerSettings(serverId, server) )
                settings.Save();
        }

		/// <summary>
		/// Exports what is stored now, not the running tray's in-memory settings.
		/// </summary>
		private static void ExportSettings()
		{
			var settings = new Settings();
			settings.Load();
			ExportSettings(settings);
		}

		internal static void ExportSettings(Settings settings)
		{
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.Filter = Resources.XML_Filter;
            saveFile.InitialDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            saveFile.FileName = DEFAULT_SETTINGS_FILE;
            if (saveFile.ShowDialog() == DialogResult.OK)
                ExportSettings(saveFile.FileName, settings);
		}

		private static void ExportSettings(string filename)
		{
			var settings = new Settings();
			settings.Load();
			ExportSettings(filename, settings);
		}

		private static void ExportSettings(string filename, Settings settings)
		{
			try
			{
				settings.ExportSettings(filename);
			}
			catch(Exception e)
			{
				// The exception message is appended to the resource text so the user sees the
				// cause.
				MessageBox.Show(Resources.Export_Failed + e.Message, Resources.Export_Failed_Title,
					MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private static void ShowString(Settings settings, string serverName, string userName)
		{
			if( settings == null )
			{
				settings = new Settings();
				settings.Load();
			}

		    // When unconfigured, the settings window must close with OK and leave the settings
		    // configured, or nothing is shown.
		    if (!settings.Configured)
		    {
		        SettingsForm form = new SettingsForm(settings);
		        if( form.ShowDialog() != DialogResult.OK || !form.Configured )
		            return;
		    }

		    SecurityString image = SecurityString.GetInstance(settings);
		    if( !String.IsNullOrEmpty(serverName) )
		        image.ServerName = serverName;
		    image.CloseDelay = settings.CloseDelay;
		    if( userName != null ) image.Username = userName;
		    else if( settings.Username != null ) image.Username = settings.Username;
		    // The window runs only when no server was requested or the requested name is still set
		    // on the image after assignment; otherwise the command ends without showing anything.
		    if( image.ServerName == serverName || String.IsNullOrEmpty(serverName) )
		        Application.Run(image);
		}

		private static void ShowOptions()
		{
			Application.Run(new HelpForm());
		}

		private static void ShowServers()
		{
			Application.Run(new ServersForm());
		}

		/// <summary>
		/// The context has no main form, so the loop keeps running with only the tray icon until
		/// ExitThread is called.
		/// </summary>
		private static void StartTaskbar(Settings settings)
		{
			taskbar = new SwivelTaskbar(settings);
			context = new ApplicationContext();
			Application.Run(context);
		}

		private void NotifyIconDoubleClick(object sender, EventArgs e)
		{
			// A null sender leaves the server name empty, the same as the "From any server" entry.
			GetImageItemClick(null, null);
		}

		private void GetImageItemClick(object sender, EventArgs e)
		{
			GetImageItem(sender, Image.ImageType.turing);
		}

		/// <summary>
		/// The server comes from the clicked item's Tag: "" for any server, a server's name for a
		/// "From ..." entry, or the only server's name when UpdateMenu put it on the top item. The
		/// Get String Index and Request Security String items have no Tag set, so they pass null.
		/// </summary>
		private void GetImageItem(object sender, Image.ImageType imgType)
		{
            if( !settings.Configured )
            {
                MessageBox.Show(this, Resources.Configuration_Required, Resources.Configuration_Required_Title,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			string server = "";
			if( sender is MenuItem )
			    server = (string)((MenuItem)sender).Tag;

            string username = settings.Username;
            if (String.IsNullOrEmpty(username))
            {
                var identity = WindowsIdentity.GetCurrent();
                if (identity != null)
                {
                    username = identity.Name;
                    if (username != null && settings.RemoveDomain)
                    {
                        // This fallback strips up to the first backslash, while CheckSettings uses
                        // the last one.
                        int i = username.IndexOf('\\');
                        if (i >= 0) username = username.Substring(i + 1);
                    }
                }
            }
			SecurityString image = SecurityString.GetInstance(settings);
			image.ServerName = server;
			image.Username = username;
		    image.ImageType = imgType;
		    image.CloseDelay = settings.CloseDelay;
			if( image.RefreshImage() )
			{
                RunType type = settings.ProgramRunType;
                string prog = settings.ProgramToRun;
                // An empty program path turns every run type into Never, so nothing is launched.
                if (String.IsNullOrEmpty(prog)) type = RunType.Never;
				if( type == RunType.OnNotFound )
				{
					// The process name is the file name without folder or extension:
					// "tools\viewer.exe" gives "viewer", and the program starts only when no
					// process of that name runs.
					int i = prog.LastIndexOf('\\');
					string name = i < 0 ? prog : prog.Substring(i + 1);
					i = name.LastIndexOf('.');
					if( i > 0 ) name = name.Substring(0, i);
					Process[] pl = Process.GetProcessesByName(name);
					if( pl.Length == 0 ) 
						RunExternalProgram();
				}
				else if( type == RunType.Always )
				{
					RunExternalProgram();
				}
			    // OnShow launches the program just before the modal dialog, and only when
			    // the image is not already visible.
			    if( !image.Visible )
			    {
			        if( type == RunType.OnShow ) RunExternalProgram();
			        image.ShowDialog();
			        if( IsDisposed ) context.ExitThread();
			    }
			}
			else 
			    image.Hide();
		}

        private void RunExternalProgram()
        {
            ProcessStartInfo pi = new ProcessStartInfo();
            pi.UseShellExecute = true;
            pi.FileName = settings.ProgramToRun;
            pi.WorkingDirectory = settings.ProgramWorkingDirectory;
            // Every "%USER%" in the arguments is replaced with the configured username. Disposing
            // the Process object after Start only frees the handle; the started program keeps
            // running.
            pi.Arguments = settings.ProgramArguments.Replace("%USER%", settings.Username);
            using (var p = new Process())
            {
                p.StartInfo = pi;
                p.Start();
            }
        }

		private void SettingsItemClick(object sender, EventArgs e)
		{
			if( setForm == null )
				setForm = new SettingsForm(settings);
			setForm.Focus();
			// A window that is already open is just restored; otherwise it is shown modally, and
			// the menu is rebuilt only when it closes with OK.
			if( setForm.Visible )
			{
				if( setForm.WindowState == FormWindowState.Minimized )
					setForm.WindowState = FormWindowState.Normal;
			}
			else if( setForm.ShowDialog(this) == DialogResult.OK )
				UpdateMenu();
			if( IsDisposed ) context.ExitThread();
		}

		private void UpdateMenu()
		{
			var items = getImageItem.MenuItems;
			// With a single server there is no submenu: the top item carries that server's name as
			// its Tag.
			if( settings.ServerCount == 1 )
			{
				items.Clear();
				getImageItem.Tag = settings[0].Name;
				return;
			}

			// Layout: index 0 "From any server", index 1 "Select server", then one entry per
			// server from index 2. mc is counted before the two fixed entries are added. Existing
			// server entries are relabelled in place, extras are removed and missing ones are
			// appended. For example, with three servers and four items, indexes 2 and 3 are
			// relabelled and a third server entry is appended.
			int mc = items.Count;
			int sc = settings.ServerCount;
			if( mc == 0 )
			{
				var item = new MenuItem("From any server", GetImageItemClick);
				item.Tag = "";
				items.Add(item);
				item = new MenuItem("Select server", MnuSelectClick);
				item.Tag = "";
				items.Add(item);
			}
			
			int j = 0;
			int i = 2;
			for( ; j < sc && i < mc; j++, i++ )
			{
				items[i].Text = "From " + settings[j].Name;
				items[i].Tag = settings[j].Name;
			}
			
			while( i < items.Count )
				items.RemoveAt(i);
			
			for( ; j < sc; j++ )
			{
				var item = new MenuItem("From " + settings[j].Name, GetImageItemClick);
				item.Tag = settings[j].Name;
				items.Add(item);
			}
		}

		private void ExitItemClick(object sender, EventArgs e)
		{
			// Exiting hides the tray icon so it leaves the tray (Mono finalizes a still-visible icon
			// again at shutdown), closes the windows the tray has open, disposes the form and with it
			// the components container holding the icon, then ends the ApplicationContext loop. Under
			// Mono that ends the loop only while no dialog runs, so a tray dialog that returns to a
			// disposed form ends it again.
			notifyIcon.Visible = false;
			foreach( Form form in new ArrayList(Application.OpenForms) )
				form.Close();
			taskbar.Dispose();
			context.ExitThread();
		}

		private void SettingsTimerTick(object sender, EventArgs e)
		{
            // This fires once after startup: it disables itself first, so it does not tick again while
            // the settings form it opens, if nothing is configured yet, is shown modally.
            settingsTimer.Enabled = false;
            if( !settings.Configured )
                SettingsItemClick(null, null);
		}

		private void MnuHelpClick(object sender, EventArgs e)
		{
			var help = new HelpForm();
			help.ShowDialog(this);
			if( IsDisposed ) context.ExitThread();
		}

		private void MnuSelectClick(object sender, EventArgs e)
		{
			// Gives the server list the tray's own settings object, so edits made there can reach
			// the menu handlers.
			var form = new ServersForm(settings);
			form.ShowDialog(this);
			if( IsDisposed ) context.ExitThread();
		}

		private void MnuAboutClick(object sender, EventArgs e)
		{
			var about = new AboutBox();
			about.ShowDialog();
			if( IsDisposed ) context.ExitThread();
		}

		private void MnuGetIndexClick(object sender, EventArgs e)
		{
			GetImageItem(sender, Image.ImageType.index);
		}

		private void MnuGetMessageClick(object sender, EventArgs e)
		{
			GetImageItem(sender, Image.ImageType.passmark);
		}
	}
}
