using System.Drawing;
using System.Windows.Forms;

namespace SQLPermissionsExtractor.PL
{
    partial class Form_Options
    {
        private System.ComponentModel.IContainer components = null;

        private Label lblDatabases;
        private Label lblPassword;
        private CheckedListBox _DatabasesChLBx;
        private CheckBox _ObjectLevelPermissionsChBx;
        private CheckBox _EnableLoginChBx;
        private CheckBox _SchemaOwnershipChBx;
        private TextBox _PasswordTxBx;
        private CheckBox _KeepPasswordChBx;
        private Button _OKBtn;
        private Button _CancelBtn;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblDatabases = new Label();
            this.lblPassword = new Label();
            this._DatabasesChLBx = new CheckedListBox();
            this._ObjectLevelPermissionsChBx = new CheckBox();
            this._EnableLoginChBx = new CheckBox();
            this._SchemaOwnershipChBx = new CheckBox();
            this._PasswordTxBx = new TextBox();
            this._KeepPasswordChBx = new CheckBox();
            this._OKBtn = new Button();
            this._CancelBtn = new Button();
            this.SuspendLayout();
            // 
            // lblDatabases
            // 
            this.lblDatabases.Location = new Point(12, 12);
            this.lblDatabases.Size = new Size(360, 22);
            this.lblDatabases.Text = "Include database access";
            // 
            // _DatabasesChLBx
            // 
            this._DatabasesChLBx.CheckOnClick = true;
            this._DatabasesChLBx.Location = new Point(12, 37);
            this._DatabasesChLBx.Name = "_DatabasesChLBx";
            this._DatabasesChLBx.Size = new Size(360, 150);
            this._DatabasesChLBx.TabIndex = 0;
            // 
            // _ObjectLevelPermissionsChBx
            // 
            this._ObjectLevelPermissionsChBx.Location = new Point(12, 195);
            this._ObjectLevelPermissionsChBx.Name = "_ObjectLevelPermissionsChBx";
            this._ObjectLevelPermissionsChBx.Size = new Size(360, 25);
            this._ObjectLevelPermissionsChBx.TabIndex = 1;
            this._ObjectLevelPermissionsChBx.Text = "Apply object level permissions";
            // 
            // _EnableLoginChBx
            // 
            this._EnableLoginChBx.Location = new Point(12, 222);
            this._EnableLoginChBx.Name = "_EnableLoginChBx";
            this._EnableLoginChBx.Size = new Size(360, 25);
            this._EnableLoginChBx.TabIndex = 2;
            this._EnableLoginChBx.Text = "Enable login";
            // 
            // _SchemaOwnershipChBx
            // 
            this._SchemaOwnershipChBx.Location = new Point(12, 249);
            this._SchemaOwnershipChBx.Name = "_SchemaOwnershipChBx";
            this._SchemaOwnershipChBx.Size = new Size(360, 25);
            this._SchemaOwnershipChBx.TabIndex = 3;
            this._SchemaOwnershipChBx.Text = "Include schema ownership";
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new Point(12, 285);
            this.lblPassword.Size = new Size(130, 25);
            this.lblPassword.Text = "Login password:";
            // 
            // _PasswordTxBx
            // 
            this._PasswordTxBx.Location = new Point(145, 282);
            this._PasswordTxBx.Name = "_PasswordTxBx";
            this._PasswordTxBx.Size = new Size(227, 25);
            this._PasswordTxBx.TabIndex = 4;
            this._PasswordTxBx.UseSystemPasswordChar = true;
            // 
            // _KeepPasswordChBx
            // 
            this._KeepPasswordChBx.Location = new Point(145, 312);
            this._KeepPasswordChBx.Name = "_KeepPasswordChBx";
            this._KeepPasswordChBx.Size = new Size(227, 25);
            this._KeepPasswordChBx.TabIndex = 5;
            this._KeepPasswordChBx.Text = "Keep password";
            // 
            // _OKBtn
            // 
            this._OKBtn.BackColor = Color.Gainsboro;
            this._OKBtn.FlatAppearance.BorderSize = 0;
            this._OKBtn.FlatStyle = FlatStyle.Flat;
            this._OKBtn.Font = new Font("Proxima Nova Lt", 10.2F);
            this._OKBtn.Location = new Point(166, 350);
            this._OKBtn.Name = "_OKBtn";
            this._OKBtn.Size = new Size(100, 25);
            this._OKBtn.TabIndex = 6;
            this._OKBtn.Text = "OK";
            this._OKBtn.Click += new System.EventHandler(this._OKBtn_Click);
            // 
            // _CancelBtn
            // 
            this._CancelBtn.BackColor = Color.WhiteSmoke;
            this._CancelBtn.DialogResult = DialogResult.Cancel;
            this._CancelBtn.FlatAppearance.BorderSize = 0;
            this._CancelBtn.FlatStyle = FlatStyle.Flat;
            this._CancelBtn.Font = new Font("Proxima Nova Lt", 10.2F);
            this._CancelBtn.Location = new Point(272, 350);
            this._CancelBtn.Name = "_CancelBtn";
            this._CancelBtn.Size = new Size(100, 25);
            this._CancelBtn.TabIndex = 7;
            this._CancelBtn.Text = "Cancel";
            // 
            // Form_Options
            // 
            this.AcceptButton = this._OKBtn;
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.CancelButton = this._CancelBtn;
            this.ClientSize = new Size(384, 388);
            this.Controls.Add(this.lblDatabases);
            this.Controls.Add(this._DatabasesChLBx);
            this.Controls.Add(this._ObjectLevelPermissionsChBx);
            this.Controls.Add(this._EnableLoginChBx);
            this.Controls.Add(this._SchemaOwnershipChBx);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this._PasswordTxBx);
            this.Controls.Add(this._KeepPasswordChBx);
            this.Controls.Add(this._OKBtn);
            this.Controls.Add(this._CancelBtn);
            this.Font = new Font("Proxima Nova Rg", 11.25F);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_Options";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Options";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
