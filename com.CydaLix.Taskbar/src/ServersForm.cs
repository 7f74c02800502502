/*
 * Lists the configured servers and, on double-click, points the shared security string window at
 * the chosen server. The window comes from SecurityString.GetInstance, so repeated double-clicks
 * reuse one window: a hidden one is shown, a visible one is refreshed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using com.CydaLix.Taskbar.Tools;

namespace com.CydaLix.Taskbar
{
    public class ServersForm : Form
    {
        private readonly Settings settings;
        private IContainer components;
        private Button btnClose;
        private ListBox lstServers;
        
        public ServersForm()
        {
            InitializeComponent();
            // Without supplied settings, this form loads its own copy.
            settings = new Settings();
            settings.Load();
        }

        public ServersForm(Settings settings)
        {
            InitializeComponent();
            this.settings = settings;
        }

        private void lstServers_DoubleClick(object sender, EventArgs e)
        {
            if (lstServers.SelectedItem == null)
            {
                return;
            }
            // GetInstance builds a new window only when none exists or the last was disposed;
            // otherwise it hands the existing one these settings.
            SecurityString ss = SecurityString.GetInstance(settings);
            // An unconfigured name shows an error box and leaves the previous server in place.
            ss.ServerName = ((ServerSettings)lstServers.SelectedItem).Name;
            // A delay of zero or less turns auto-close off.
            ss.CloseDelay = settings.CloseDelay;
            if (!ss.Visible)
            {
                ss.Show();
            }
            else
            {
                ss.RefreshImage();
            }
        }

        private void ServersForm_Load(object sender, EventArgs e)
        {
            RefreshServers();
        }

        private void RefreshServers()
        {
            lstServers.Items.Clear();
            foreach (ServerSettings ss in settings)
            {
                // The list shows each entry through its ToString.
                lstServers.Items.Add(ss);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ServersForm));
            this.btnClose = new Button();
            this.lstServers = new ListBox();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(109, 256);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += btnClose_Click;
            // 
            // lstServers
            // 
            this.lstServers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lstServers.FormattingEnabled = true;
            this.lstServers.Location = new Point(12, 15);
            this.lstServers.Name = "lstServers";
            this.lstServers.Size = new Size(268, 225);
            this.lstServers.TabIndex = 2;
            this.lstServers.DoubleClick += lstServers_DoubleClick;
            // 
            // ServersForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(292, 288);
            this.Controls.Add(this.lstServers);
            this.Controls.Add(this.btnClose);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "ServersForm";
            this.Text = "List of PINsafe servers";
            this.Load += ServersForm_Load;
            this.ResumeLayout(false);
        }
    }
}
