/*
 * Edits a working copy of a Settings object in a dialog and writes it back only on OK. Each time
 * the form becomes visible, CopySettings clones the given settings into edited, and ShowSettings
 * fills the controls. The list and the detail panel stay in step through current: StoreServer
 * writes the panel back before a selection change, add, move, export or OK. The updating flag
 * keeps the list's selection event from storing while code rebuilds the list. Cancel leaves the
 * given settings as they were.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using com.CydaLix.Taskbar.Tools;

namespace com.CydaLix.Taskbar
{
    /// <summary>
    /// Edits the general settings, the program to run and the server list. Each time it is shown it
    /// works on a copy of the settings it was given; OK copies the edits back and saves them.
    /// </summary>
    public class SettingsForm : Form
    {
        /// <summary>
        /// The caller's settings; only BtnOKClick changes them, through CopySettings and Save.
        /// </summary>
        private readonly Settings settings;
        /// <summary>
        /// The working copy every control reads and writes; replaced on each show and on import.
        /// </summary>
        private Settings edited = new Settings();
        /// <summary>
        /// The selected server inside edited, or null with no selection; because it is an object in
        /// the working copy, StoreServer writes into edited directly.
        /// </summary>
        private ServerSettings current;
        /// <summary>
        /// True while code changes the list box, so that LstServersSelectedIndexChanged ignores
        /// those changes and does not store the panel into the wrong server.
        /// </summary>
        private bool updating;
        private GroupBox grpGeneral;
        private Label lblUsername;
        private TextBox txtUsername;
        private CheckBox chkRemoveDomain;
        private CheckBox chkPermitSelfSigned;
        private CheckBox chkShowBorder;
        private Label lblImageScale;
        private NumericUpDown numImageScale;
        private Label lblCloseDelay;
        private NumericUpDown numCloseDelay;
        private Label lblHelpUrl;
        private TextBox txtHelpUrl;
        private Label lblResetPinUrl;
        private TextBox txtResetPinUrl;
        private GroupBox grpProgram;
        private Label lblProgram;
        private TextBox txtProgram;
        private Label lblArguments;
        private TextBox txtArguments;
        private Label lblWorkingDir;
        private TextBox txtWorkingDir;
        private Label lblRunType;
        private ComboBox cboRunType;
        private GroupBox grpServers;
        private ListBox lstServers;
        private Button btnAdd;
        private Button btnRemove;
        private Button btnUp;
        private Button btnDown;
        private Panel pnlServer;
        private Label lblName;
        private TextBox txtName;
        private Label lblConnectionType;
        private ComboBox cboConnectionType;
        private Label lblServer;
        private TextBox txtServer;
        private Label lblPort;
        private TextBox txtPort;
        private Label lblPath;
        private TextBox txtPath;
        private CheckBox chkSsl;
        private Label lblTlsType;
        private ComboBox cboTlsType;
        private CheckBox chkAutomaticProxy;
        private Label lblProxy;
        private TextBox txtProxy;
        private Button btnImport;
        private Button btnExport;
        private Button btnOK;
        private Button btnCancel;

        public SettingsForm(Settings settings)
        {
            InitializeComponent();
            this.settings = settings;
            // The combo boxes hold enum names, so ShowSettings selects values with ToString and
            // the store methods read them back with Enum.Parse.
            cboRunType.Items.AddRange(Enum.GetNames(typeof(RunType)));
            cboConnectionType.Items.AddRange(Enum.GetNames(typeof(ServerType)));
            cboTlsType.Items.AddRange(Enum.GetNames(typeof(SecurityProtocolType)));
        }

        /// <summary>
        /// True if the edited settings have a server configured.
        /// </summary>
        public bool Configured
        {
            // Reads the working copy, so the result includes unsaved edits and imports.
            get { return edited.Configured; }
        }

        private void SettingsFormVisibleChanged(object sender, EventArgs e)
        {
            // The handler also runs on hiding; only showing reloads, so edits dropped by Cancel
            // are gone the next time the form opens.
            if (Visible)
            {
                edited = new Settings();
                CopySettings(settings, edited);
                ShowSettings();
            }
        }

        /// <summary>
        /// Copies the settings this form edits, and a copy of each server.
        /// </summary>
        private static void CopySettings(Settings from, Settings to)
        {
            to.Username = from.Username;
            to.RemoveDomain = from.RemoveDomain;
            to.PermitSelfSigned = from.PermitSelfSigned;
            to.ShowBorder = from.ShowBorder;
            to.ImageScale = from.ImageScale;
            to.CloseDelay = from.CloseDelay;
            to.HelpUrl = from.HelpUrl;
            to.ResetPinUrl = from.ResetPinUrl;
            to.ProgramToRun = from.ProgramToRun;
            to.ProgramArguments = from.ProgramArguments;
            to.ProgramWorkingDirectory = from.ProgramWorkingDirectory;
            to.ProgramRunType = from.ProgramRunType;
            // The target's servers are cleared first so the copy replaces the list instead of
            // appending; each server is then re-added by name and copied field by field.
            to.Clear();
            foreach (ServerSettings server in from)
            {
                ServerSettings copy = to.AddServer(server.Name);
                copy.ConnectionType = server.ConnectionType;
                copy.Server = server.Server;
                copy.Port = server.Port;
                copy.Path = server.Path;
                copy.SslEnabled = server.SslEnabled;
                copy.TlsType = server.TlsType;
                copy.UseAutomaticProxy = server.UseAutomaticProxy;
                copy.Proxy = server.Proxy;
            }
        }

        private void ShowSettings()
        {
            txtUsername.Text = edited.Username;
            chkRemoveDomain.Checked = edited.RemoveDomain;
            chkPermitSelfSigned.Checked = edited.PermitSelfSigned;
            chkShowBorder.Checked = edited.ShowBorder;
            // The stored fraction shows as a percentage clamped to the spin box range, because
            // Value outside Minimum to Maximum throws: 1.5 shows 150, 0.05 rises to 10, and 7
            // falls to 500.
            numImageScale.Value = (decimal)Math.Min(500, Math.Max(10, edited.ImageScale * 100));
            // The same clamp keeps the delay within numCloseDelay's limits of 0 to 100000.
            numCloseDelay.Value = Math.Min(100000, Math.Max(0, edited.CloseDelay));
            txtHelpUrl.Text = edited.HelpUrl;
            txtResetPinUrl.Text = edited.ResetPinUrl;
            txtProgram.Text = edited.ProgramToRun;
            txtArguments.Text = edited.ProgramArguments;
            txtWorkingDir.Text = edited.ProgramWorkingDirectory;
            cboRunType.SelectedItem = edited.ProgramRunType.ToString();
            // Selects the first server, or nothing when the list is empty.
            RefreshServers(0);
        }

        private void StoreSettings()
        {
            edited.Username = txtUsername.Text;
            edited.RemoveDomain = chkRemoveDomain.Checked;
            edited.PermitSelfSigned = chkPermitSelfSigned.Checked;
            edited.ShowBorder = chkShowBorder.Checked;
            // Turns the percentage back into a fraction: 150 becomes 1.5.
            edited.ImageScale = (double)numImageScale.Value / 100.0;
            edited.CloseDelay = (int)numCloseDelay.Value;
            edited.HelpUrl = txtHelpUrl.Text;
            edited.ResetPinUrl = txtResetPinUrl.Text;
            edited.ProgramToRun = txtProgram.Text;
            edited.ProgramArguments = txtArguments.Text;
            edited.ProgramWorkingDirectory = txtWorkingDir.Text;
            // Parses the enum name that ShowSettings selected.
            edited.ProgramRunType = (RunType)Enum.Parse(typeof(RunType), cboRunType.Text);
            // The open server is stored last, so export and OK include panel edits not yet
            // committed by a selection change.
            StoreServer();
        }

        /// <summary>
        /// Fills the list with the server names and selects the one at select, or the last.
        /// </summary>
        private void RefreshServers(int select)
        {
            updating = true;
            lstServers.Items.Clear();
            foreach (ServerSettings server in edited)
            {
                lstServers.Items.Add(server.Name);
            }
            // An index past the end selects the last server, and with no servers this is -1, which
            // clears the selection; for example, select 3 with 2 servers selects index 1.
            lstServers.SelectedIndex = Math.Min(select, edited.ServerCount - 1);
            updating = false;
            // current is read from the rebuilt selection rather than kept, because an add, remove
            // or move can change which server sits at each index.
            current = lstServers.SelectedIndex < 0 ? null : edited[lstServers.SelectedIndex];
            ShowServer();
        }

        private void ShowServer()
        {
            // With no selection, the panel is disabled and shows a blank unnamed server's
            // defaults.
            pnlServer.Enabled = current != null;
            ServerSettings server = current ?? new ServerSettings("");
            txtName.Text = server.Name;
            cboConnectionType.SelectedItem = server.ConnectionType.ToString();
            txtServer.Text = server.Server;
            txtPort.Text = server.Port;
            txtPath.Text = server.Path;
            chkSsl.Checked = server.SslEnabled;
            cboTlsType.SelectedItem = server.TlsType.ToString();
            chkAutomaticProxy.Checked = server.UseAutomaticProxy;
            txtProxy.Text = server.Proxy;
        }

        /// <summary>
        /// Writes the fields back into the selected server; a name that is empty or taken is
        /// refused and the old one kept.
        /// </summary>
        private void StoreServer()
        {
            if (current == null)
            {
                return;
            }
            // The name is trimmed before UpdateServerName sees it, so spaces around it never reach
            // the stored name.
            if (!edited.UpdateServerName(current, txtName.Text.Trim()))
            {
                txtName.Text = current.Name;
            }
            updating = true;
            // The list item at current.Index is renamed under updating, so any selection event
            // this raises is ignored instead of storing the panel again.
            lstServers.Items[current.Index] = current.Name;
            updating = false;
            current.ConnectionType = (ServerType)Enum.Parse(typeof(ServerType), cboConnectionType.Text);
            current.Server = txtServer.Text;
            current.Port = txtPort.Text;
            current.Path = txtPath.Text;
            current.SslEnabled = chkSsl.Checked;
            current.TlsType = (SecurityProtocolType)Enum.Parse(typeof(SecurityProtocolType), cboTlsType.Text);
            current.UseAutomaticProxy = chkAutomaticProxy.Checked;
            current.Proxy = txtProxy.Text;
        }

        /// <summary>
        /// The panel must be stored into the old server before current moves; in the other order,
        /// the old panel's values would be written into the newly selected server.
        /// </summary>
        private void LstServersSelectedIndexChanged(object sender, EventArgs e)
        {
            if (updating)
            {
                return;
            }
            StoreServer();
            current = lstServers.SelectedIndex < 0 ? null : edited[lstServers.SelectedIndex];
            ShowServer();
        }

        private void BtnAddClick(object sender, EventArgs e)
        {
            StoreServer();
            ServerSettings server = null;
            // Counting starts at one past the server count and goes up until AddServer returns a
            // server rather than null; with 2 servers, if "Server 3" is refused, "Server 4" is
            // tried next.
            for (int n = edited.ServerCount + 1; server == null; n++)
            {
                server = edited.AddServer("Server " + n);
            }
            // Selects the new server so its panel opens at once.
            RefreshServers(server.Index);
        }

        private void BtnRemoveClick(object sender, EventArgs e)
        {
            if (current == null)
            {
                return;
            }
            // The removed server's panel edits are discarded with it; keeping the index moves the
            // next server into the selection, or the new last one if the last was removed.
            int index = current.Index;
            edited.RemoveServer(index);
            RefreshServers(index);
        }

        private void BtnUpClick(object sender, EventArgs e)
        {
            if (current == null || current.Index == 0)
            {
                return;
            }
            // Panel edits are stored before the move, and RefreshServers then reselects current at
            // its Index after MoveServerUp.
            StoreServer();
            edited.MoveServerUp(current.Index);
            RefreshServers(current.Index);
        }

        private void BtnDownClick(object sender, EventArgs e)
        {
            // The last server cannot move down, so the button does nothing there.
            if (current == null || current.Index == edited.ServerCount - 1)
            {
                return;
            }
            StoreServer();
            edited.MoveServerDown(current.Index);
            RefreshServers(current.Index);
        }

        private void BtnImportClick(object sender, EventArgs e)
        {
            // When ImportSettings returns null, the working copy is left as it was; otherwise the
            // imported settings replace edited whole, and ShowSettings reloads every control and
            // resets current from the new list.
            Settings imported = SwivelTaskbar.ImportSettings();
            if (imported != null)
            {
                edited = imported;
                ShowSettings();
            }
        }

        private void BtnExportClick(object sender, EventArgs e)
        {
            // Exports the working copy, including control edits not yet saved.
            StoreSettings();
            SwivelTaskbar.ExportSettings(edited);
        }

        private void BtnOKClick(object sender, EventArgs e)
        {
            // StoreSettings must come before the copy so the last panel edits are included.
            // DialogResult is set only after Save, so if saving throws, the dialog stays open.
            StoreSettings();
            CopySettings(edited, settings);
            settings.Save();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Also attaches SettingsFormVisibleChanged, so the first Show loads the copy into the
        /// controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpGeneral = new GroupBox();
            this.lblUsername = new Label();
            this.txtUsername = new TextBox();
            this.chkRemoveDomain = new CheckBox();
            this.chkPermitSelfSigned = new CheckBox();
            this.chkShowBorder = new CheckBox();
            this.lblImageScale = new Label();
            this.numImageScale = new NumericUpDown();
            this.lblCloseDelay = new Label();
            this.numCloseDelay = new NumericUpDown();
            this.lblHelpUrl = new Label();
            this.txtHelpUrl = new TextBox();
            this.lblResetPinUrl = new Label();
            this.txtResetPinUrl = new TextBox();
            this.grpProgram = new GroupBox();
            this.lblProgram = new Label();
            this.txtProgram = new TextBox();
            this.lblArguments = new Label();
            this.txtArguments = new TextBox();
            this.lblWorkingDir = new Label();
            this.txtWorkingDir = new TextBox();
            this.lblRunType = new Label();
            this.cboRunType = new ComboBox();
            this.grpServers = new GroupBox();
            this.lstServers = new ListBox();
            this.btnAdd = new Button();
            this.btnRemove = new Button();
            this.btnUp = new Button();
            this.btnDown = new Button();
            this.pnlServer = new Panel();
            this.lblName = new Label();
            this.txtName = new TextBox();
            this.lblConnectionType = new Label();
            this.cboConnectionType = new ComboBox();
            this.lblServer = new Label();
            this.txtServer = new TextBox();
            this.lblPort = new Label();
            this.txtPort = new TextBox();
            this.lblPath = new Label();
            this.txtPath = new TextBox();
            this.chkSsl = new CheckBox();
            this.lblTlsType = new Label();
            this.cboTlsType = new ComboBox();
            this.chkAutomaticProxy = new CheckBox();
            this.lblProxy = new Label();
            this.txtProxy = new TextBox();
            this.btnImport = new Button();
            this.btnExport = new Button();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.grpGeneral.SuspendLayout();
            this.grpProgram.SuspendLayout();
            this.grpServers.SuspendLayout();
            this.pnlServer.SuspendLayout();
            ((ISupportInitialize)this.numImageScale).BeginInit();
            ((ISupportInitialize)this.numCloseDelay).BeginInit();
            this.SuspendLayout();
            // 
            // grpGeneral
            // 
            this.grpGeneral.Controls.Add(this.lblUsername);
            this.grpGeneral.Controls.Add(this.txtUsername);
            this.grpGeneral.Controls.Add(this.chkRemoveDomain);
            this.grpGeneral.Controls.Add(this.chkPermitSelfSigned);
            this.grpGeneral.Controls.Add(this.chkShowBorder);
            this.grpGeneral.Controls.Add(this.lblImageScale);
            this.grpGeneral.Controls.Add(this.numImageScale);
            this.grpGeneral.Controls.Add(this.lblCloseDelay);
            this.grpGeneral.Controls.Add(this.numCloseDelay);
            this.grpGeneral.Controls.Add(this.lblHelpUrl);
            this.grpGeneral.Controls.Add(this.txtHelpUrl);
            this.grpGeneral.Controls.Add(this.lblResetPinUrl);
            this.grpGeneral.Controls.Add(this.txtResetPinUrl);
            this.grpGeneral.Location = new Point(12, 12);
            this.grpGeneral.Name = "grpGeneral";
            this.grpGeneral.Size = new Size(280, 230);
            this.grpGeneral.TabIndex = 0;
            this.grpGeneral.Text = "General";
            // 
            // lblUsername
            // 
            this.lblUsername.Location = new Point(8, 22);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new Size(96, 17);
            this.lblUsername.TabIndex = 0;
            this.lblUsername.Text = "Username:";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new Point(110, 19);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new Size(160, 20);
            this.txtUsername.TabIndex = 1;
            // 
            // chkRemoveDomain
            // 
            this.chkRemoveDomain.Location = new Point(8, 45);
            this.chkRemoveDomain.Name = "chkRemoveDomain";
            this.chkRemoveDomain.Size = new Size(262, 20);
            this.chkRemoveDomain.TabIndex = 2;
            this.chkRemoveDomain.Text = "Remove the domain from the user name";
            this.chkRemoveDomain.UseVisualStyleBackColor = true;
            // 
            // chkPermitSelfSigned
            // 
            this.chkPermitSelfSigned.Location = new Point(8, 68);
            this.chkPermitSelfSigned.Name = "chkPermitSelfSigned";
            this.chkPermitSelfSigned.Size = new Size(262, 20);
            this.chkPermitSelfSigned.TabIndex = 3;
            this.chkPermitSelfSigned.Text = "Permit self-signed certificates";
            this.chkPermitSelfSigned.UseVisualStyleBackColor = true;
            // 
            // chkShowBorder
            // 
            this.chkShowBorder.Location = new Point(8, 91);
            this.chkShowBorder.Name = "chkShowBorder";
            this.chkShowBorder.Size = new Size(262, 20);
            this.chkShowBorder.TabIndex = 4;
            this.chkShowBorder.Text = "Show the window border";
            this.chkShowBorder.UseVisualStyleBackColor = true;
            // 
            // lblImageScale
            // 
            this.lblImageScale.Location = new Point(8, 120);
            this.lblImageScale.Name = "lblImageScale";
            this.lblImageScale.Size = new Size(96, 17);
            this.lblImageScale.TabIndex = 5;
            this.lblImageScale.Text = "Image scale (%):";
            // 
            // numImageScale
            // 
            this.numImageScale.Location = new Point(110, 117);
            this.numImageScale.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            this.numImageScale.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            this.numImageScale.Name = "numImageScale";
            this.numImageScale.Size = new Size(70, 20);
            this.numImageScale.TabIndex = 6;
            // 
            // lblCloseDelay
            // 
            this.lblCloseDelay.Location = new Point(8, 146);
            this.lblCloseDelay.Name = "lblCloseDelay";
            this.lblCloseDelay.Size = new Size(96, 17);
            this.lblCloseDelay.TabIndex = 7;
            this.lblCloseDelay.Text = "Close after (s):";
            // 
            // numCloseDelay
            // 
            this.numCloseDelay.Location = new Point(110, 143);
            this.numCloseDelay.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.numCloseDelay.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.numCloseDelay.Name = "numCloseDelay";
            this.numCloseDelay.Size = new Size(70, 20);
            this.numCloseDelay.TabIndex = 8;
            // 
            // lblHelpUrl
            // 
            this.lblHelpUrl.Location = new Point(8, 172);
            this.lblHelpUrl.Name = "lblHelpUrl";
            this.lblHelpUrl.Size = new Size(96, 17);
            this.lblHelpUrl.TabIndex = 9;
            this.lblHelpUrl.Text = "Help URL:";
            // 
            // txtHelpUrl
            // 
            this.txtHelpUrl.Location = new Point(110, 169);
            this.txtHelpUrl.Name = "txtHelpUrl";
            this.txtHelpUrl.Size = new Size(160, 20);
            this.txtHelpUrl.TabIndex = 10;
            // 
            // lblResetPinUrl
            // 
            this.lblResetPinUrl.Location = new Point(8, 198);
            this.lblResetPinUrl.Name = "lblResetPinUrl";
            this.lblResetPinUrl.Size = new Size(96, 17);
            this.lblResetPinUrl.TabIndex = 11;
            this.lblResetPinUrl.Text = "Reset PIN URL:";
            // 
            // txtResetPinUrl
            // 
            this.txtResetPinUrl.Location = new Point(110, 195);
            this.txtResetPinUrl.Name = "txtResetPinUrl";
            this.txtResetPinUrl.Size = new Size(160, 20);
            this.txtResetPinUrl.TabIndex = 12;
            // 
            // grpProgram
            // 
            this.grpProgram.Controls.Add(this.lblProgram);
            this.grpProgram.Controls.Add(this.txtProgram);
            this.grpProgram.Controls.Add(this.lblArguments);
            this.grpProgram.Controls.Add(this.txtArguments);
            this.grpProgram.Controls.Add(this.lblWorkingDir);
            this.grpProgram.Controls.Add(this.txtWorkingDir);
            this.grpProgram.Controls.Add(this.lblRunType);
            this.grpProgram.Controls.Add(this.cboRunType);
            this.grpProgram.Location = new Point(12, 248);
            this.grpProgram.Name = "grpProgram";
            this.grpProgram.Size = new Size(280, 130);
            this.grpProgram.TabIndex = 1;
            this.grpProgram.Text = "Program to run";
            // 
            // lblProgram
            // 
            this.lblProgram.Location = new Point(8, 22);
            this.lblProgram.Name = "lblProgram";
            this.lblProgram.Size = new Size(96, 17);
            this.lblProgram.TabIndex = 0;
            this.lblProgram.Text = "Program:";
            // 
            // txtProgram
            // 
            this.txtProgram.Location = new Point(110, 19);
            this.txtProgram.Name = "txtProgram";
            this.txtProgram.Size = new Size(160, 20);
            this.txtProgram.TabIndex = 1;
            // 
            // lblArguments
            // 
            this.lblArguments.Location = new Point(8, 48);
            this.lblArguments.Name = "lblArguments";
            this.lblArguments.Size = new Size(96, 17);
            this.lblArguments.TabIndex = 2;
            this.lblArguments.Text = "Arguments:";
            // 
            // txtArguments
            // 
            this.txtArguments.Location = new Point(110, 45);
            this.txtArguments.Name = "txtArguments";
            this.txtArguments.Size = new Size(160, 20);
            this.txtArguments.TabIndex = 3;
            // 
            // lblWorkingDir
            // 
            this.lblWorkingDir.Location = new Point(8, 74);
            this.lblWorkingDir.Name = "lblWorkingDir";
            this.lblWorkingDir.Size = new Size(96, 17);
            this.lblWorkingDir.TabIndex = 4;
            this.lblWorkingDir.Text = "Working folder:";
            // 
            // txtWorkingDir
            // 
            this.txtWorkingDir.Location = new Point(110, 71);
            this.txtWorkingDir.Name = "txtWorkingDir";
            this.txtWorkingDir.Size = new Size(160, 20);
            this.txtWorkingDir.TabIndex = 5;
            // 
            // lblRunType
            // 
            this.lblRunType.Location = new Point(8, 100);
            this.lblRunType.Name = "lblRunType";
            this.lblRunType.Size = new Size(96, 17);
            this.lblRunType.TabIndex = 6;
            this.lblRunType.Text = "Run:";
            // 
            // cboRunType
            // 
            this.cboRunType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboRunType.Location = new Point(110, 97);
            this.cboRunType.Name = "cboRunType";
            this.cboRunType.Size = new Size(160, 21);
            this.cboRunType.TabIndex = 7;
            // 
            // grpServers
            // 
            this.grpServers.Controls.Add(this.lstServers);
            this.grpServers.Controls.Add(this.btnAdd);
            this.grpServers.Controls.Add(this.btnRemove);
            this.grpServers.Controls.Add(this.btnUp);
            this.grpServers.Controls.Add(this.btnDown);
            this.grpServers.Controls.Add(this.pnlServer);
            this.grpServers.Location = new Point(304, 12);
            this.grpServers.Name = "grpServers";
            this.grpServers.Size = new Size(284, 366);
            this.grpServers.TabIndex = 2;
            this.grpServers.Text = "Servers";
            // 
            // lstServers
            // 
            this.lstServers.FormattingEnabled = true;
            this.lstServers.Location = new Point(8, 19);
            this.lstServers.Name = "lstServers";
            this.lstServers.Size = new Size(182, 95);
            this.lstServers.TabIndex = 0;
            this.lstServers.SelectedIndexChanged += LstServersSelectedIndexChanged;
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new Point(198, 19);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new Size(75, 23);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += BtnAddClick;
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new Point(198, 45);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new Size(75, 23);
            this.btnRemove.TabIndex = 2;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += BtnRemoveClick;
            // 
            // btnUp
            // 
            this.btnUp.Location = new Point(198, 71);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new Size(75, 23);
            this.btnUp.TabIndex = 3;
            this.btnUp.Text = "Up";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += BtnUpClick;
            // 
            // btnDown
            // 
            this.btnDown.Location = new Point(198, 97);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new Size(75, 23);
            this.btnDown.TabIndex = 4;
            this.btnDown.Text = "Down";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += BtnDownClick;
            // 
            // pnlServer
            // 
            this.pnlServer.Controls.Add(this.lblName);
            this.pnlServer.Controls.Add(this.txtName);
            this.pnlServer.Controls.Add(this.lblConnectionType);
            this.pnlServer.Controls.Add(this.cboConnectionType);
            this.pnlServer.Controls.Add(this.lblServer);
            this.pnlServer.Controls.Add(this.txtServer);
            this.pnlServer.Controls.Add(this.lblPort);
            this.pnlServer.Controls.Add(this.txtPort);
            this.pnlServer.Controls.Add(this.lblPath);
            this.pnlServer.Controls.Add(this.txtPath);
            this.pnlServer.Controls.Add(this.chkSsl);
            this.pnlServer.Controls.Add(this.lblTlsType);
            this.pnlServer.Controls.Add(this.cboTlsType);
            this.pnlServer.Controls.Add(this.chkAutomaticProxy);
            this.pnlServer.Controls.Add(this.lblProxy);
            this.pnlServer.Controls.Add(this.txtProxy);
            this.pnlServer.Location = new Point(4, 120);
            this.pnlServer.Name = "pnlServer";
            this.pnlServer.Size = new Size(276, 240);
            this.pnlServer.TabIndex = 5;
            // 
            // lblName
            // 
            this.lblName.Location = new Point(4, 6);
            this.lblName.Name = "lblName";
            this.lblName.Size = new Size(96, 17);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Name:";
            // 
            // txtName
            // 
            this.txtName.Location = new Point(106, 3);
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size(166, 20);
            this.txtName.TabIndex = 1;
            // 
            // lblConnectionType
            // 
            this.lblConnectionType.Location = new Point(4, 32);
            this.lblConnectionType.Name = "lblConnectionType";
            this.lblConnectionType.Size = new Size(96, 17);
            this.lblConnectionType.TabIndex = 2;
            this.lblConnectionType.Text = "Connection type:";
            // 
            // cboConnectionType
            // 
            this.cboConnectionType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboConnectionType.Location = new Point(106, 29);
            this.cboConnectionType.Name = "cboConnectionType";
            this.cboConnectionType.Size = new Size(166, 21);
            this.cboConnectionType.TabIndex = 3;
            // 
            // lblServer
            // 
            this.lblServer.Location = new Point(4, 58);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new Size(96, 17);
            this.lblServer.TabIndex = 4;
            this.lblServer.Text = "Server:";
            // 
            // txtServer
            // 
            this.txtServer.Location = new Point(106, 55);
            this.txtServer.Name = "txtServer";
            this.txtServer.Size = new Size(166, 20);
            this.txtServer.TabIndex = 5;
            // 
            // lblPort
            // 
            this.lblPort.Location = new Point(4, 84);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new Size(96, 17);
            this.lblPort.TabIndex = 6;
            this.lblPort.Text = "Port:";
            // 
            // txtPort
            // 
            this.txtPort.Location = new Point(106, 81);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new Size(166, 20);
            this.txtPort.TabIndex = 7;
            // 
            // lblPath
            // 
            this.lblPath.Location = new Point(4, 110);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new Size(96, 17);
            this.lblPath.TabIndex = 8;
            this.lblPath.Text = "Path:";
            // 
            // txtPath
            // 
            this.txtPath.Location = new Point(106, 107);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new Size(166, 20);
            this.txtPath.TabIndex = 9;
            // 
            // chkSsl
            // 
            this.chkSsl.Location = new Point(4, 133);
            this.chkSsl.Name = "chkSsl";
            this.chkSsl.Size = new Size(262, 20);
            this.chkSsl.TabIndex = 10;
            this.chkSsl.Text = "Use SSL";
            this.chkSsl.UseVisualStyleBackColor = true;
            // 
            // lblTlsType
            // 
            this.lblTlsType.Location = new Point(4, 160);
            this.lblTlsType.Name = "lblTlsType";
            this.lblTlsType.Size = new Size(96, 17);
            this.lblTlsType.TabIndex = 11;
            this.lblTlsType.Text = "TLS type:";
            // 
            // cboTlsType
            // 
            this.cboTlsType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboTlsType.Location = new Point(106, 157);
            this.cboTlsType.Name = "cboTlsType";
            this.cboTlsType.Size = new Size(166, 21);
            this.cboTlsType.TabIndex = 12;
            // 
            // chkAutomaticProxy
            // 
            this.chkAutomaticProxy.Location = new Point(4, 183);
            this.chkAutomaticProxy.Name = "chkAutomaticProxy";
            this.chkAutomaticProxy.Size = new Size(262, 20);
            this.chkAutomaticProxy.TabIndex = 13;
            this.chkAutomaticProxy.Text = "Use the automatic proxy";
            this.chkAutomaticProxy.UseVisualStyleBackColor = true;
            // 
            // lblProxy
            // 
            this.lblProxy.Location = new Point(4, 210);
            this.lblProxy.Name = "lblProxy";
            this.lblProxy.Size = new Size(96, 17);
            this.lblProxy.TabIndex = 14;
            this.lblProxy.Text = "Proxy:";
            // 
            // txtProxy
            // 
            this.txtProxy.Location = new Point(106, 207);
            this.txtProxy.Name = "txtProxy";
            this.txtProxy.Size = new Size(166, 20);
            this.txtProxy.TabIndex = 15;
            // 
            // btnImport
            // 
            this.btnImport.Location = new Point(12, 390);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new Size(75, 23);
            this.btnImport.TabIndex = 3;
            this.btnImport.Text = "Import...";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += BtnImportClick;
            // 
            // btnExport
            // 
            this.btnExport.Location = new Point(93, 390);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new Size(75, 23);
            this.btnExport.TabIndex = 4;
            this.btnExport.Text = "Export...";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += BtnExportClick;
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(432, 390);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += BtnOKClick;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(513, 390);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(600, 425);
            this.Controls.Add(this.grpGeneral);
            this.Controls.Add(this.grpProgram);
            this.Controls.Add(this.grpServers);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PINsafe Server Settings";
            this.VisibleChanged += SettingsFormVisibleChanged;
            ((ISupportInitialize)this.numImageScale).EndInit();
            ((ISupportInitialize)this.numCloseDelay).EndInit();
            this.grpGeneral.ResumeLayout(false);
            this.grpGeneral.PerformLayout();
            this.grpProgram.ResumeLayout(false);
            this.grpProgram.PerformLayout();
            this.grpServers.ResumeLayout(false);
            this.grpServers.PerformLayout();
            this.pnlServer.ResumeLayout(false);
            this.pnlServer.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
