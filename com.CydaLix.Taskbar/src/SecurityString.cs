using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using com.CydaLix.Taskbar.Image;
using com.CydaLix.Taskbar.Properties;
using com.CydaLix.Taskbar.Tools;

namespace com.CydaLix.Taskbar
{
    /// <summary>
    /// Borderless, always-on-top window showing the downloaded security image, an optional user
    /// box, control buttons and a context menu. GetInstance hands out one shared instance kept in a
    /// static field, which is cleared when the form closes.
    /// </summary>
    public class SecurityString : Form
    {
        private const string FORM_TITLE = "Swivel Security String";
        /// <summary>
        /// Upper bound for settings.ImageScale. Values outside 0.25 to this bound fall back to 1.
        /// </summary>
        private const double MAX_SCALE = 4;
        private ContextMenu contextMenu;
        private MenuItem refreshItem;
        private Settings settings;
        private static SecurityString instance;
        private Label lblUser;
        private TextBox txtUsername;
        private Panel pnlUser;
        private MenuItem mnuShowUser;
        private Timer closeTimer;
        private Panel pnlControls;
        private Button btnHelp;
        private Button btnRefresh;
        private Button btnReset;
        private Button btnClose;
        private Panel pnlImage;
        private MenuItem mnuImageType;
        private MenuItem imgTuring;
        private MenuItem imgIndex;
        private MenuItem imgString;
        private IContainer components;
        private bool showUser;
        private readonly int defaultPanelWidth;
        private readonly int defaultPanelHeight;
        private readonly SwivelImage swivelImage;

        /// <summary>
        /// Gets an instance of the form using the supplied settings 
        /// if it was previously uninitialised or disposed
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static SecurityString GetInstance(Settings settings)
        {
            // A null argument leaves the shared instance untouched, so this returns null if none
            // exists yet or the last one was closed.
            if (settings != null)
            {
                Initialise(settings);
            }
            return instance;
        }

        /// <summary>
        /// Ensures that there is an instance initialised
        /// </summary>
        /// <param name="settings"></param>
        static void Initialise(Settings settings)
        {
            // A disposed form cannot be shown again, so a new one is built. Otherwise only the
            // form's settings field is replaced, and the image control keeps the settings it was
            // built with.
            if (instance == null || instance.IsDisposed)
            {
                instance = new SecurityString(settings);
            }
            else
            {
                instance.settings = settings;
            }
        }

        // used to check if we have shown an exception box for this event yet
        private Guid lastEvent = Guid.Empty;

        SecurityString(Settings settings)
        {
            InitializeComponent();
            this.settings = settings;
            swivelImage = new SwivelImage(settings);
            // Every image change, whether a load or a rescale, lays the form out again through
            // ResetDisplay.
            swivelImage.ImageChanged += ResetDisplay;
            // The image fills the window, so its double-click is the window's.
            swivelImage.DoubleClick += SecurityStringDoubleClick;
            pnlImage.Controls.Add(swivelImage);
            // The panel size from the designer (300 x 81) is captured before any rescale. It is
            // the minimum image area used by ResetDisplay.
            defaultPanelHeight = pnlImage.Height;
            defaultPanelWidth = pnlImage.Width;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or sets the security string server
        /// </summary>
        public string ServerName
        {
            get
            {
                return swivelImage.ServerName;
            }
            set
            {
                // Null or empty clears the server instead of being checked against the settings.
                if (string.IsNullOrEmpty(value))
                {
                    swivelImage.ServerName = "";
                }
                else
                {
                    try
                    {
                        // An unknown name is reported and ignored, so the previous server stays.
                        // An exception from the lookup is reported the same way.
                        if (!settings.Contains(value))
                        {
                            MessageBox.Show(string.Format(Resources.Server_Not_Configured, value), Resources.Swivel_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        else
                        {
                            swivelImage.ServerName = value;
                        }
                    }
                    catch
                    {
                        MessageBox.Show(string.Format(Resources.Server_Not_Configured, value), Resources.Swivel_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the username that the security string request user parameter should be. If '?' is supplied then the ShowUser property is set to true and the username query box will be shown.
        /// </summary>
        public string Username
        {
            get
            {
                return swivelImage.Username;
            }
            set
            {
                // "?" or empty leaves the image's user unchanged and only opens the user box so a
                // name can be typed in.
                if (value == "?" || string.IsNullOrEmpty(value))
                {
                    ShowUser = true;
                }
                else
                {
                    ShowUser = false;
                    swivelImage.Username = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the user query box is shown or not
        /// </summary>
        public bool ShowUser
        {
            get { return showUser; }
            set
            {
                showUser = value;
                mnuShowUser.Checked = value;
                // While hidden, only the flag and the menu tick change. Layout waits until
                // SecurityStringShown calls ResetDisplay.
                if (Visible)
                {
                    ResetDisplay();
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of image to retrieve: TURing, String Index or Request String
        /// </summary>
        public ImageType ImageType
        {
            get
            {
                return swivelImage.ImageType;
            }
            set
            {
                swivelImage.ImageType = value;
            }
        }

        /// <summary>
        /// Called when the image changes (e.g. due to scaling) and handles poistioning of controls, resizing of the form, the menu, etc.
        /// </summary>
        private void ResetDisplay()
        {
            // A zero OriginalWidth means no image has been loaded yet, so the form keeps its
            // current size until the first image comes.
            if (swivelImage.OriginalWidth == 0)
            {
                //No security string image has been loaded yet: fetch the first one, unless a fetch has
                //already failed and been reported; a loaded image lays the form out through ImageChanged
                if (lastEvent == Guid.Empty)
                {
                    RefreshImage();
                }
                return;
            }

            double scalingFactor = settings.ImageScale;
            // An out-of-range scale falls back to 100%, so a bad setting cannot collapse the form
            // or stretch it past 4x.
            if (scalingFactor < 0.25 || scalingFactor > MAX_SCALE)
            {
                scalingFactor = 1;
            }

            // The image area never shrinks below the captured panel size. Example: a 200 x 60
            // image at scale 1.5 gives height max(81,60)*1.5 = 121 and width max(300,200)*1.5 =
            // 450.
            int imageHeight = Math.Max(defaultPanelHeight, swivelImage.OriginalHeight);
            int imageWidth = Math.Max(defaultPanelWidth, swivelImage.OriginalWidth);

            int imageSectionHeight = (int)(imageHeight * scalingFactor);
            // Example: 121 image + 41 controls, plus 37 for the user box when shown, gives 199.
            int scaledFormHeight = imageSectionHeight + pnlControls.Height;
            int totalFormHeight = showUser ? scaledFormHeight + pnlUser.Height : scaledFormHeight;
            Size formSize = new Size {Height = totalFormHeight };
            
            if (scalingFactor > 1) // scale is bigger than 100%
            {
                int scaledImageWidth = (int)(imageWidth * scalingFactor);
                formSize.Width = scaledImageWidth;
                ClientSize = formSize;
                
                swivelImage.Dock = DockStyle.Fill;
                pnlImage.Width = scaledImageWidth;
                pnlImage.Height = imageSectionHeight;
                // Example: at scale 2 with a form width of 600, Left = (1 - 0.5) * 600 / 2 = 150.
                pnlControls.Left = (int)((1 - (1 / scalingFactor)) * Width / 2);
            }
            else if (scalingFactor < 1) // scale is smaller than 100%
            {
                // Below 100% the form keeps its width, and only the image shrinks and is centred.
                // Example: a 280-wide image at 0.5 is 140 wide, with Left = (300 - 140) / 2 = 80.
                formSize.Width = ClientSize.Width; //reset to default width
                ClientSize = formSize;
                
                swivelImage.Dock = DockStyle.None;
                swivelImage.Width = (int)(swivelImage.OriginalWidth * scalingFactor);
                swivelImage.Height = imageSectionHeight;
                pnlImage.Height = imageSectionHeight;
                swivelImage.Top = 0;
                swivelImage.Left = (pnlImage.Width - swivelImage.Width) / 2;
            }
            else // 100%
            {
                formSize.Width = ClientSize.Width; //reset to default width
                ClientSize = formSize;
                
                // Since imageWidth is at least the default panel width, this holds only for images
                // narrower than the panel. Wider images fill the panel again, as when first shown.
                if (swivelImage.OriginalWidth < imageWidth) //To fix the size of the image if it wont fit inside the normal size (e.g. if it was scaled < 100% previously)
                {
                    swivelImage.Dock = DockStyle.None;
                    swivelImage.Width = swivelImage.OriginalWidth;
                    swivelImage.Height = imageSectionHeight;
                    pnlImage.Height = imageSectionHeight;
                    swivelImage.Top = 0;
                    swivelImage.Left = (pnlImage.Width - swivelImage.Width) / 2;
                }
                else
                {
                    swivelImage.Dock = DockStyle.Fill;
                }
            }

            if (showUser)
            {
                pnlUser.Visible = true;
                txtUsername.Text = Username;
                // The +1 leaves a one-pixel gap between the stacked panels.
                pnlImage.Top = pnlUser.Bottom + 1;
            }
            else
            {
                pnlUser.Visible = false;
                pnlImage.Top = 0;
            }
            pnlControls.Top = pnlImage.Bottom + 1;
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(SecurityString));
            this.contextMenu = new ContextMenu();
            this.refreshItem = new MenuItem();
            this.mnuShowUser = new MenuItem();
            this.mnuImageType = new MenuItem();
            this.imgTuring = new MenuItem();
            this.imgIndex = new MenuItem();
            this.imgString = new MenuItem();
            this.lblUser = new Label();
            this.txtUsername = new TextBox();
            this.pnlUser = new Panel();
            this.closeTimer = new Timer(this.components);
            this.pnlControls = new Panel();
            this.btnClose = new Button();
            this.btnHelp = new Button();
            this.btnRefresh = new Button();
            this.btnReset = new Button();
            this.pnlImage = new Panel();
            this.pnlUser.SuspendLayout();
            this.pnlControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new[] { this.refreshItem, this.mnuShowUser, this.mnuImageType });
            // 
            // refreshItem
            // 
            this.refreshItem.DefaultItem = true;
            this.refreshItem.Index = 0;
            this.refreshItem.Text = "Refresh";
            this.refreshItem.Click += RefreshItemClick;
            // 
            // mnuShowUser
            // 
            this.mnuShowUser.Index = 1;
            this.mnuShowUser.Text = "Show &User";
            this.mnuShowUser.Click += MnuShowUserClick;
            // 
            // mnuImageType
            // 
            this.mnuImageType.Index = 2;
            this.mnuImageType.MenuItems.AddRange(new[] { this.imgTuring, this.imgIndex, this.imgString });
            this.mnuImageType.Text = "Image Type";
            // 
            // imgTuring
            // 
            this.imgTuring.Index = 0;
            this.imgTuring.Text = "TURing";
            this.imgTuring.Click += ImgTuringClick;
            // 
            // imgIndex
            // 
            this.imgIndex.Index = 1;
            this.imgIndex.Text = "String Index";
            this.imgIndex.Click += ImgIndexClick;
            // 
            // imgString
            // 
            this.imgString.Index = 2;
            this.imgString.Text = "Request String";
            this.imgString.Click += ImgStringClick;
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new Point(12, 12);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new Size(58, 13);
            this.lblUser.TabIndex = 1;
            this.lblUser.Text = "Username:";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new Point(90, 8);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new Size(183, 20);
            this.txtUsername.TabIndex = 2;
            this.txtUsername.KeyDown += TxtUsernameKeyDown;
            this.txtUsername.Validated += TxtUsernameValidated;
            // 
            // pnlUser
            // 
            this.pnlUser.Controls.Add(this.txtUsername);
            this.pnlUser.Controls.Add(this.lblUser);
            this.pnlUser.Dock = DockStyle.Top;
            this.pnlUser.Location = new Point(0, 0);
            this.pnlUser.Name = "pnlUser";
            this.pnlUser.Size = new Size(300, 37);
            this.pnlUser.TabIndex = 3;
            // 
            // closeTimer
            // 
            this.closeTimer.Interval = 120000;
            this.closeTimer.Tick += CloseTimerTick;
            // 
            // pnlControls
            // 
            this.pnlControls.BackColor = SystemColors.Window;
            this.pnlControls.Controls.Add(this.btnClose);
            this.pnlControls.Controls.Add(this.btnHelp);
            this.pnlControls.Controls.Add(this.btnRefresh);
            this.pnlControls.Controls.Add(this.btnReset);
            this.pnlControls.Dock = DockStyle.Bottom;
            this.pnlControls.Location = new Point(0, 118);
            this.pnlControls.Name = "pnlControls";
            this.pnlControls.Size = new Size(300, 41);
            this.pnlControls.TabIndex = 4;
            // 
            // btnClose
            // 
            this.btnClose.BackColor = SystemColors.Control;
            this.btnClose.Location = new Point(225, 7);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(67, 26);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += BtnCloseClick;
            // 
            // btnHelp
            // 
            this.btnHelp.BackColor = SystemColors.Control;
            this.btnHelp.Location = new Point(153, 7);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new Size(67, 26);
            this.btnHelp.TabIndex = 2;
            this.btnHelp.Text = "Help";
            this.btnHelp.UseVisualStyleBackColor = false;
            this.btnHelp.Click += BtnHelpClick;
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackColor = SystemColors.Control;
            this.btnRefresh.Location = new Point(81, 7);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new Size(67, 26);
            this.btnRefresh.TabIndex = 1;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.UseVisualStyleBackColor = false;
            this.btnRefresh.Click += BtnRefreshClick;
            // 
            // btnReset
            // 
            this.btnReset.BackColor = SystemColors.Control;
            this.btnReset.Location = new Point(9, 7);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new Size(67, 26);
            this.btnReset.TabIndex = 0;
            this.btnReset.Text = "Reset PIN";
            this.btnReset.UseVisualStyleBackColor = false;
            this.btnReset.Click += BtnResetClick;
            // 
            // pnlImage
            // 
            this.pnlImage.Dock = DockStyle.Fill;
            this.pnlImage.Location = new Point(0, 37);
            this.pnlImage.Name = "pnlImage";
            this.pnlImage.Size = new Size(300, 81);
            this.pnlImage.TabIndex = 5;
            // 
            // SecurityString
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.BackColor = SystemColors.Window;
            this.ClientSize = new Size(300, 159);
            this.ContextMenu = this.contextMenu;
            this.ControlBox = false;
            this.Controls.Add(this.pnlImage);
            this.Controls.Add(this.pnlControls);
            this.Controls.Add(this.pnlUser);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SecurityString";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Security String";
            this.TopMost = true;
            this.Closing += SecurityStringClosing;
            this.FormClosed += SecurityStringFormClosed;
            this.Load += SecurityStringLoad;
            this.Shown += SecurityStringShown;
            this.DoubleClick += SecurityStringDoubleClick;
            this.KeyUp += SecurityStringKeyUp;
            this.pnlUser.ResumeLayout(false);
            this.pnlUser.PerformLayout();
            this.pnlControls.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Downloads the current security string image from the server and displays it
        /// </summary>
        /// <returns>Returns true if successful, false otherwise</returns>
        public bool RefreshImage()
        {
            // Stop then Start restarts the auto-close countdown, so the window closes CloseDelay
            // seconds after the last refresh (120000 ms by default); a CloseDelay of zero or less
            // leaves auto-close off.
            if (settings.CloseDelay > 0)
            {
                closeTimer.Stop();
                closeTimer.Start();
            }
            try
            {
                if (showUser)
                {
                    // With the user box open, the typed name is what the request uses, and the
                    // title leaves the user out.
                    swivelImage.Username = txtUsername.Text;
                    Text = FORM_TITLE;
                }
                else if (settings.ShowBorder)
                {
                    // The title carries the user only when a border, and so a title bar, is shown.
                    Text = FORM_TITLE + " (" + Username + ")";
                }
                swivelImage.ImageError -= SwivelImageImageError;
                swivelImage.ImageError += SwivelImageImageError;
                swivelImage.RefreshImage();
                // Any exception while starting the refresh is swallowed and reported only as
                // false.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Called when an error occurs with the image retreival.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SwivelImageImageError(object sender, SwivelErrorEventArgs e)
        {
            //Only show an exception box once per exception
            if (lastEvent != Guid.Empty && e.SameEvent(lastEvent))
            {
                return;
            }
            // Remember this event so repeated notifications for it show no further message boxes.
            lastEvent = e.EventID;
            try
            {
                Exception ex = e.GetException();
                if (ex.InnerException != null) //Inner exception will contain useful text in this case
                {
                    ex = ex.InnerException;
                }
                // Failures while showing the message are swallowed so the error handler itself
                // never throws.
                MessageBox.Show(ex.Message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called when the form is opened
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SecurityStringLoad(object sender, EventArgs e)
        {
            // A border gives the form a title bar, which RefreshImage fills with the user name.
            FormBorderStyle = settings.ShowBorder? FormBorderStyle.FixedSingle : FormBorderStyle.None;
            // Zero or negative coordinates count as unset and centre the form. A saved X or Y of
            // exactly 0 is therefore never restored.
            if (settings.ImageLocationX > 0 && settings.ImageLocationY > 0)
            {
                Location = new Point(settings.ImageLocationX, settings.ImageLocationY);
            }
            else
            {
                CenterToScreen();
            }
        }

        /// <summary>
        /// Called when the security string window is doubleclicked - will refresh the image as a convenience
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SecurityStringDoubleClick(object sender, EventArgs e)
        {
            RefreshImage();
        }

        /// <summary>
        /// Handles various keypresses, for example: Escape- close, Return or F5- refresh, etc
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SecurityStringKeyUp(object sender, KeyEventArgs e)
        {
            switch(e.KeyCode)
            {
                case Keys.Escape: //close
                    Close();
                    break;
                
                case Keys.Return:
                case Keys.F5: //refresh image
                    RefreshImage();
                    break;
                
                case Keys.F1: //help
                    ShowHelp();
                    break;
            }
        }

        /// <summary>
        /// Remember the form location
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SecurityStringClosing(object sender, CancelEventArgs e)
        {
            // This is saved on every close, including the auto-close timer, so the next Load
            // reopens the form in the same place.
            settings.ImageLocationX = Location.X;
            settings.ImageLocationY = Location.Y;
        }

        /// <summary>
        /// Called when the refesh item is clicked on the contextmenu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshItemClick(object sender, EventArgs e)
        {
            RefreshImage();
        }

        /// <summary>
        /// Shows the form if it is hidden and refreshes the image
        /// </summary>
        public void ShowString()
        {
            if (!Visible)
            {
                Show();
            }
            RefreshImage();
        }

        /// <summary>
        /// Shows the security string for the specified server
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="serverName"></param>
        public static void ShowSecurityString(Settings settings, string serverName)
        {
            // This builds a separate form, not the shared instance returned by GetInstance.
            var ssForm = new SecurityString(settings) { ServerName = serverName };
            ssForm.ShowString();
        }

        public static void ShowSecurityString(Settings settings)
        {
            // An empty server name clears the server instead of raising the not-configured
            // message.
            ShowSecurityString(settings, "");
        }

        private void SecurityStringShown(object sender, EventArgs e)
        {
            // With no user known, the user box is forced open so a name can be entered.
            if (string.IsNullOrEmpty(Username))
            {
                ShowUser = true;
            }
            if (showUser)
            {
                txtUsername.Text = Username;
            }
            else
            {
                pnlUser.Visible = false;
            }
            // The Help and Reset PIN buttons appear only when their URL is configured.
            btnHelp.Visible = settings.HelpUrl != null && !"".Equals(settings.HelpUrl);
            btnReset.Visible = settings.ResetPinUrl != null && !"".Equals(settings.ResetPinUrl);
            ResetDisplay();
            // This runs after ResetDisplay so the check uses the final size.
            CheckPosition();
        }

        /// <summary>
        /// Ensure that the form is visible on the screen
        /// </summary>
        private void CheckPosition()
        {
            // The working area excludes the taskbar. Each axis corrects at most one edge, moving
            // the form 5 pixels inside it.
            Rectangle area = Screen.FromHandle(Handle).WorkingArea;
            if (Top < area.Top)
            {
                Top = area.Top + 5;
            }
            else if (Bottom > area.Bottom)
            {
                Top = area.Bottom - Height - 5;
            }
            if (Left < area.Left)
            {
                Left = area.Left + 5;
            }
            else if (Right > area.Right)
            {
                Left = area.Right - Width - 5;
            }
        }

        private void SecurityStringFormClosed(object sender, FormClosedEventArgs e)
        {
            // Clears the shared instance so the next GetInstance builds a new form, and stops this
            // one's auto-close timer, which Mono would otherwise stop from the finalizer at exit and hang.
            instance = null;
            closeTimer.Stop();
        }

        private void MnuShowUserClick(object sender, EventArgs e)
        {
            ShowUser = !showUser;
        }

        private void TxtUsernameValidated(object sender, EventArgs e)
        {
            // Only a non-empty name that differs from the current user triggers a download when
            // focus leaves the box.
            if (txtUsername.Text != "" && txtUsername.Text != Username) 
            {
                RefreshImage();
            }
        }

        private void TxtUsernameKeyDown(object sender, KeyEventArgs e)
        {
            switch(e.KeyCode)
            {
                case Keys.Return:
                case Keys.F5:
                    RefreshImage();
                    break;
                
                case Keys.F1:
                    ShowHelp();
                    break;
            }
        }

        private void CloseTimerTick(object sender, EventArgs e)
        {
            Close();
        }

        public int CloseDelay
        {
            // The property is in seconds while the timer keeps milliseconds. Example: 120000 ms
            // reads as 120.
            get { return closeTimer.Interval / 1000; }
            set
            {
            	// Zero or negative disables auto-close and leaves the interval as it was.
            	if (value <= 0)
                {
                    closeTimer.Enabled = false;
                }
                else
                {
                    closeTimer.Enabled = true;
                    // Example: 30 becomes 30000 ms.
                    closeTimer.Interval = value * 1000;
                    closeTimer.Start();
                }
            }
        }

        /// <summary>
        /// When the Refresh button is clicked, it refreshes the image and possibly launches the external program
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRefreshClick(object sender, EventArgs e)
        {
            RefreshImage();

            // Always starts the program every time. OnNotFound starts it only if no process
            // with the same name is running.
            switch (settings.ProgramRunType)
            {
                case RunType.Always:
                    RunExternalProgram();
                    break;
                
                case RunType.OnNotFound:
                    string fileName = settings.ProgramToRun;
                    if (fileName != null && !"".Equals(fileName))
                    {
                        // The process name is the file name without folder and last extension.
                        // Example: C:\Tools\app.exe gives app. A leading dot (idx 0) is kept so
                        // the name is never emptied.
                        int idx = fileName.LastIndexOf('\\');
                        fileName = idx < 0 ? fileName : fileName.Substring(idx + 1);
                        idx = fileName.LastIndexOf('.');
                        if (idx > 0)
                        {
                            fileName = fileName.Substring(0, idx);
                        }
                        if (Process.GetProcessesByName(fileName).Length == 0)
                        {
                            RunExternalProgram();
                        }
                    }
                    break;
            }
        }

        private void ShowHelp()
        {
            string url = settings.HelpUrl;
            if (url != null && !"".Equals(url))
            {
                // On .NET Framework, Process.Start with a URL opens it through the shell, normally
                // in the default browser.
                Process.Start(url);
            }
        }

        private void BtnHelpClick(object sender, EventArgs e)
        {
            ShowHelp();
        }

        private void ShowResetPin()
        {
            string url = settings.ResetPinUrl;
            if (url != null && !"".Equals(url))
            {
                Process.Start(url);
            }
        }

        private void BtnResetClick(object sender, EventArgs e)
        {
            ShowResetPin();
        }

        private void BtnCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        private void ImgTuringClick(object sender, EventArgs e)
        {
            ImageType = ImageType.turing;
            RefreshImage();
        }

        private void ImgIndexClick(object sender, EventArgs e)
        {
            ImageType = ImageType.index;
            RefreshImage();
        }

        private void ImgStringClick(object sender, EventArgs e)
        {
            ImageType = ImageType.passmark;
            RefreshImage();
        }

        private void RunExternalProgram()
        {
            if (string.IsNullOrEmpty(settings.ProgramToRun))
            {
                return;
            }
            // Shell execute lets ProgramToRun be a document as well as an executable. %USER% is
            // replaced with settings.Username, not the name typed in the user box.
            using (var process = new Process
                              {
                                  StartInfo =
                                      {
                                          UseShellExecute = true,
                                          FileName = settings.ProgramToRun,
                                          WorkingDirectory = settings.ProgramWorkingDirectory,
                                          Arguments = settings.ProgramArguments.Replace("%USER%", settings.Username)
                                      }
                              })
            {
                process.Start();
            }
        }
    }
}
