/*
 * Builds a fixed-size dialog and fills its title and three labels from the executing assembly's
 * product, version and description attributes, after the designer layout has created the controls.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace com.CydaLix.Taskbar
{
    /// <summary>
    /// Shows the product name, version and description from the assembly's attributes.
    /// </summary>
    public class AboutBox : Form
    {
        private Label lblProduct;
        private Label lblVersion;
        private Label lblDescription;
        private Button btnOK;

        public AboutBox()
        {
            // The labels are created in InitializeComponent, so it must run before any Text is
            // set.
            InitializeComponent();
            Assembly assembly = Assembly.GetExecutingAssembly();
            string product = assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
            Text = "About " + product;
            lblProduct.Text = product;
            lblVersion.Text = "Version " + assembly.GetName().Version;
            lblDescription.Text = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>().Description;
        }

        private void InitializeComponent()
        {
            this.lblProduct = new Label();
            this.lblVersion = new Label();
            this.lblDescription = new Label();
            this.btnOK = new Button();
            this.SuspendLayout();
            // 
            // lblProduct
            // 
            this.lblProduct.Location = new Point(12, 12);
            this.lblProduct.Name = "lblProduct";
            this.lblProduct.Size = new Size(296, 17);
            this.lblProduct.TabIndex = 0;
            // 
            // lblVersion
            // 
            this.lblVersion.Location = new Point(12, 36);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new Size(296, 17);
            this.lblVersion.TabIndex = 1;
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new Point(12, 60);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new Size(296, 44);
            this.lblDescription.TabIndex = 2;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(233, 112);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // AboutBox
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new Size(320, 147);
            this.Controls.Add(this.lblProduct);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
