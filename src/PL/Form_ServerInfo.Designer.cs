using System.Drawing;
using System.Windows.Forms;

namespace SQLPermissionsExtractor.PL
{
    partial class Form_ServerInfo
    {
        private System.ComponentModel.IContainer components = null;

        private Label lblServerName;
        private Label lblAuthentication;
        private Label lblUserName;
        private Label lblPassword;
        private TextBox _ServerNameTxBx;
        private ComboBox _AuthenticationCmBx;
        private TextBox _UserNameTxBx;
        private TextBox _PasswordTxBx;
        private CheckBox _RememberPasswordChBx;
        private Button _ConnectBtn;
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
            this.lblServerName = new Label();
            this.lblAuthentication = new Label();
            this.lblUserName = new Label();
            this.lblPassword = new Label();
            this._ServerNameTxBx = new TextBox();
            this._AuthenticationCmBx = new ComboBox();
            this._UserNameTxBx = new TextBox();
            this._PasswordTxBx = new TextBox();
            this._RememberPasswordChBx = new CheckBox();
            this._ConnectBtn = new Button();
            this._CancelBtn = new Button();
            this.SuspendLayout();
            // 
            // lblServerName
            // 
            this.lblServerName.Location = new Point(12, 15);
            this.lblServerName.Size = new Size(120, 25);
            this.lblServerName.Text = "Server name:";
            // 
            // lblAuthentication
            // 
            this.lblAuthentication.Location = new Point(12, 50);
            this.lblAuthentication.Size = new Size(120, 25);
            this.lblAuthentication.Text = "Authentication:";
            // 
            // lblUserName
            // 
            this.lblUserName.Location = new Point(12, 85);
            this.lblUserName.Size = new Size(120, 25);
            this.lblUserName.Text = "User name:";
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new Point(12, 120);
            this.lblPassword.Size = new Size(120, 25);
            this.lblPassword.Text = "Password:";
            // 
            // _ServerNameTxBx
            // 
            this._ServerNameTxBx.Location = new Point(140, 12);
            this._ServerNameTxBx.Name = "_ServerNameTxBx";
            this._ServerNameTxBx.Size = new Size(300, 25);
            this._ServerNameTxBx.TabIndex = 0;
            // 
            // _AuthenticationCmBx
            // 
            this._AuthenticationCmBx.DropDownStyle = ComboBoxStyle.DropDownList;
            this._AuthenticationCmBx.Location = new Point(140, 47);
            this._AuthenticationCmBx.Name = "_AuthenticationCmBx";
            this._AuthenticationCmBx.Size = new Size(300, 25);
            this._AuthenticationCmBx.TabIndex = 1;
            this._AuthenticationCmBx.SelectedIndexChanged += new System.EventHandler(this._AuthenticationCmBx_SelectedIndexChanged);
            // 
            // _UserNameTxBx
            // 
            this._UserNameTxBx.Location = new Point(140, 82);
            this._UserNameTxBx.Name = "_UserNameTxBx";
            this._UserNameTxBx.Size = new Size(300, 25);
            this._UserNameTxBx.TabIndex = 2;
            // 
            // _PasswordTxBx
            // 
            this._PasswordTxBx.Location = new Point(140, 117);
            this._PasswordTxBx.Name = "_PasswordTxBx";
            this._PasswordTxBx.Size = new Size(300, 25);
            this._PasswordTxBx.TabIndex = 3;
            this._PasswordTxBx.UseSystemPasswordChar = true;
            // 
            // _RememberPasswordChBx
            // 
            this._RememberPasswordChBx.Location = new Point(140, 150);
            this._RememberPasswordChBx.Name = "_RememberPasswordChBx";
            this._RememberPasswordChBx.Size = new Size(300, 25);
            this._RememberPasswordChBx.TabIndex = 4;
            this._RememberPasswordChBx.Text = "Remember password";
            // 
            // _ConnectBtn
            // 
            this._ConnectBtn.BackColor = Color.Gainsboro;
            this._ConnectBtn.FlatAppearance.BorderSize = 0;
            this._ConnectBtn.FlatStyle = FlatStyle.Flat;
            this._ConnectBtn.Font = new Font("Proxima Nova Lt", 10.2F);
            this._ConnectBtn.Location = new Point(234, 190);
            this._ConnectBtn.Name = "_ConnectBtn";
            this._ConnectBtn.Size = new Size(100, 25);
            this._ConnectBtn.TabIndex = 5;
            this._ConnectBtn.Text = SQLPermissionsExtractor.Utility.Constants.Connect;
            this._ConnectBtn.Click += new System.EventHandler(this._ConnectBtn_Click);
            // 
            // _CancelBtn
            // 
            this._CancelBtn.BackColor = Color.WhiteSmoke;
            this._CancelBtn.DialogResult = DialogResult.Cancel;
            this._CancelBtn.FlatAppearance.BorderSize = 0;
            this._CancelBtn.FlatStyle = FlatStyle.Flat;
            this._CancelBtn.Font = new Font("Proxima Nova Lt", 10.2F);
            this._CancelBtn.Location = new Point(340, 190);
            this._CancelBtn.Name = "_CancelBtn";
            this._CancelBtn.Size = new Size(100, 25);
            this._CancelBtn.TabIndex = 6;
            this._CancelBtn.Text = "Cancel";
            // 
            // Form_ServerInfo
            // 
            this.AcceptButton = this._ConnectBtn;
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.CancelButton = this._CancelBtn;
            this.ClientSize = new Size(454, 228);
            this.Controls.Add(this.lblServerName);
            this.Controls.Add(this.lblAuthentication);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this._ServerNameTxBx);
            this.Controls.Add(this._AuthenticationCmBx);
            this.Controls.Add(this._UserNameTxBx);
            this.Controls.Add(this._PasswordTxBx);
            this.Controls.Add(this._RememberPasswordChBx);
            this.Controls.Add(this._ConnectBtn);
            this.Controls.Add(this._CancelBtn);
            this.Font = new Font("Proxima Nova Rg", 11.25F);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_ServerInfo";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = SQLPermissionsExtractor.Utility.Constants.connectToSQLServer;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
