/*
 * Shows a fixed dialog with a label holding the command-line usage text and a Close button that
 * ends the form, whether it runs modally or under Application.Run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.CydaLix.Taskbar
{
    /// <summary>
    /// Lists the command-line options that SwivelTaskbar.Main accepts.
    /// </summary>
    public class HelpForm : Form
    {
        private Label lblOptions;
        private Button btnClose;

        public HelpForm()
        {
            InitializeComponent();
        }

        private void BtnCloseClick(object sender, EventArgs e)
        {
            // Shown by Application.Run as well as modally: a modeless form does not close on its
            // DialogResult alone.
            Close();
        }

        private void InitializeComponent()
        {
            this.lblOptions = new Label();
            this.btnClose = new Button();
            this.SuspendLayout();
            // 
            // lblOptions
            // 
            this.lblOptions.Location = new Point(12, 12);
            this.lblOptions.Name = "lblOptions";
            this.lblOptions.Size = new Size(456, 250);
            this.lblOptions.TabIndex = 0;
            this.lblOptions.Text =
                "SwivelTaskbar [option]\n\n" +
                "(none)\tStart the taskbar program in the system tray.\n" +
                "-l\tList the configured servers.\n" +
                "-s [u=USER] [s=SERVER] [noreg]\n" +
                "\tShow the security string for USER (? asks for it) from SERVER;\n" +
                "\tnoreg does not read the stored settings.\n" +
                "-e [FILE]\tExport the stored settings to FILE (asks for a file without it).\n" +
                "-i [FILE]\tImport the settings in FILE and store them (asks for a file without it).\n" +
                "-i sid=ID\tFetch the server with this ID from the settings directory and store it.\n" +
                "-c\tClear the stored settings.\n" +
                "-n\tStart the taskbar program without reading the stored settings.\n\n" +
                "Options may also start with / or have no prefix.";
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(203, 272);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += BtnCloseClick;
            // 
            // HelpForm
            // 
            this.AcceptButton = this.btnClose;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(480, 307);
            this.Controls.Add(this.lblOptions);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HelpForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Command line options";
            this.ResumeLayout(false);
        }
    }
}
