namespace SQLPermissionsExtractor.PL
{
    partial class Form_Dashboard
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel pnlDashboard;
        private System.Windows.Forms.Button _CreateScriptBtn;
        private System.Windows.Forms.Button _SaveScriptBtn;
        private System.Windows.Forms.Button _ExecuteScriptBtn;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button SourceServerInfoBtn;
        private System.Windows.Forms.ComboBox _SourcePrincipalCmBx;
        private System.Windows.Forms.ComboBox _SourcePrincipalTypeCmBx;
        private System.Windows.Forms.ComboBox _SourceServerCmBx;
        private System.Windows.Forms.Label lblSource;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Button TargetServerInfoBtn;
        private System.Windows.Forms.TextBox _TargetPrincipalTxBx;
        private System.Windows.Forms.ComboBox _TargetDatabaseCmBx;
        private System.Windows.Forms.ComboBox _TargetServerCmBx;
        private System.Windows.Forms.Label lblTarget;
        private System.Windows.Forms.ToolTip toolTip1;
        private ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.LinkLabel linkHelp;
        private System.Windows.Forms.Panel panelhelp;
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Dashboard));
            ActiproSoftware.SyntaxEditor.Document document1 = new ActiproSoftware.SyntaxEditor.Document();
            ActiproSoftware.SyntaxEditor.VisualStudio2005SyntaxEditorRenderer visualStudio2005SyntaxEditorRenderer1 = new ActiproSoftware.SyntaxEditor.VisualStudio2005SyntaxEditorRenderer();
            this.pnlDashboard = new System.Windows.Forms.Panel();
            this.panelhelp = new System.Windows.Forms.Panel();
            this.linkHelp = new System.Windows.Forms.LinkLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.syntaxEditor1 = new ActiproSoftware.SyntaxEditor.SyntaxEditor();
            this.panel5 = new System.Windows.Forms.Panel();
            this.TargetServerInfoBtn = new System.Windows.Forms.Button();
            this._TargetPrincipalTxBx = new System.Windows.Forms.TextBox();
            this._TargetDatabaseCmBx = new System.Windows.Forms.ComboBox();
            this._TargetServerCmBx = new System.Windows.Forms.ComboBox();
            this.lblTarget = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.SourceServerInfoBtn = new System.Windows.Forms.Button();
            this._SourcePrincipalCmBx = new System.Windows.Forms.ComboBox();
            this._SourcePrincipalTypeCmBx = new System.Windows.Forms.ComboBox();
            this._SourceServerCmBx = new System.Windows.Forms.ComboBox();
            this.lblSource = new System.Windows.Forms.Label();
            this._ExecuteScriptBtn = new System.Windows.Forms.Button();
            this._SaveScriptBtn = new System.Windows.Forms.Button();
            this._CreateScriptBtn = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.pnlDashboard.SuspendLayout();
            this.panelhelp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlDashboard
            // 
            this.pnlDashboard.Controls.Add(this.panelhelp);
            this.pnlDashboard.Controls.Add(this.panel1);
            this.pnlDashboard.Controls.Add(this.panel5);
            this.pnlDashboard.Controls.Add(this.panel4);
            this.pnlDashboard.Controls.Add(this._ExecuteScriptBtn);
            this.pnlDashboard.Controls.Add(this._SaveScriptBtn);
            this.pnlDashboard.Controls.Add(this._CreateScriptBtn);
            this.pnlDashboard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDashboard.Location = new System.Drawing.Point(0, 30);
            this.pnlDashboard.Name = "pnlDashboard";
            this.pnlDashboard.Padding = new System.Windows.Forms.Padding(0, 81, 0, 0);
            this.pnlDashboard.Size = new System.Drawing.Size(969, 604);
            this.pnlDashboard.TabIndex = 2;
            // 
            // panelhelp
            // 
            this.panelhelp.Controls.Add(this.linkHelp);
            this.panelhelp.Controls.Add(this.pictureBox1);
            this.panelhelp.Location = new System.Drawing.Point(855, 29);
            this.panelhelp.Margin = new System.Windows.Forms.Padding(2);
            this.panelhelp.Name = "panelhelp";
            this.panelhelp.Size = new System.Drawing.Size(108, 51);
            this.panelhelp.TabIndex = 5;
            this.panelhelp.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            // 
            // linkHelp
            // 
            this.linkHelp.AutoSize = true;
            this.linkHelp.Font = new System.Drawing.Font("Proxima Nova Lt", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkHelp.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkHelp.LinkColor = System.Drawing.Color.RoyalBlue;
            this.linkHelp.Location = new System.Drawing.Point(16, 16);
            this.linkHelp.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.linkHelp.Name = "linkHelp";
            this.linkHelp.Size = new System.Drawing.Size(45, 18);
            this.linkHelp.TabIndex = 4;
            this.linkHelp.TabStop = true;
            this.linkHelp.Text = "HELP";
            this.linkHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkHelp_LinkClicked);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(69, 9);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(37, 40);
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.syntaxEditor1);
            this.panel1.Location = new System.Drawing.Point(17, 200);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(934, 420);
            this.panel1.TabIndex = 6;
            // 
            // syntaxEditor1
            // 
            this.syntaxEditor1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.syntaxEditor1.Document = document1;
            this.syntaxEditor1.Location = new System.Drawing.Point(0, 0);
            this.syntaxEditor1.Name = "syntaxEditor1";
            visualStudio2005SyntaxEditorRenderer1.ResetAllPropertiesOnSystemColorChange = false;
            this.syntaxEditor1.Renderer = visualStudio2005SyntaxEditorRenderer1;
            this.syntaxEditor1.Size = new System.Drawing.Size(934, 390);
            this.syntaxEditor1.SplitType = ActiproSoftware.SyntaxEditor.SyntaxEditorSplitType.None;
            this.syntaxEditor1.TabIndex = 170;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.TargetServerInfoBtn);
            this.panel5.Controls.Add(this._TargetPrincipalTxBx);
            this.panel5.Controls.Add(this._TargetDatabaseCmBx);
            this.panel5.Controls.Add(this._TargetServerCmBx);
            this.panel5.Controls.Add(this.lblTarget);
            this.panel5.Location = new System.Drawing.Point(423, 68);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(448, 128);
            this.panel5.TabIndex = 5;
            // 
            // TargetServerInfoBtn
            // 
            this.TargetServerInfoBtn.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.TargetServerInfoBtn.FlatAppearance.BorderSize = 0;
            this.TargetServerInfoBtn.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.TargetServerInfoBtn.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.TargetServerInfoBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.TargetServerInfoBtn.Font = new System.Drawing.Font("Proxima Nova Rg", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TargetServerInfoBtn.Image = ((System.Drawing.Image)(resources.GetObject("TargetServerInfoBtn.Image")));
            this.TargetServerInfoBtn.Location = new System.Drawing.Point(368, 18);
            this.TargetServerInfoBtn.Margin = new System.Windows.Forms.Padding(4);
            this.TargetServerInfoBtn.Name = "TargetServerInfoBtn";
            this.TargetServerInfoBtn.Size = new System.Drawing.Size(34, 25);
            this.TargetServerInfoBtn.TabIndex = 4;
            this.toolTip1.SetToolTip(this.TargetServerInfoBtn, "Connect To Server");
            this.TargetServerInfoBtn.UseVisualStyleBackColor = true;
            this.TargetServerInfoBtn.Click += new System.EventHandler(this.TargetServerInfoBtn_Click);
            // 
            // _TargetPrincipalTxBx
            // 
            this._TargetPrincipalTxBx.Font = new System.Drawing.Font("Proxima Nova Rg", 11.25F);
            this._TargetPrincipalTxBx.Location = new System.Drawing.Point(66, 75);
            this._TargetPrincipalTxBx.Name = "_TargetPrincipalTxBx";
            this._TargetPrincipalTxBx.Size = new System.Drawing.Size(300, 25);
            this._TargetPrincipalTxBx.TabIndex = 3;
            this._TargetPrincipalTxBx.Text = lblNewPrincipalName;
            this._TargetPrincipalTxBx.TextChanged += new System.EventHandler(this._TargetPrincipalTxBx_TextChanged);
            this._TargetPrincipalTxBx.Enter += new System.EventHandler(this._TargetPrincipalTxBx_Enter);
            this._TargetPrincipalTxBx.Leave += new System.EventHandler(this._TargetPrincipalTxBx_Leave);
            // 
            // _TargetDatabaseCmBx
            // 
            this._TargetDatabaseCmBx.Font = new System.Drawing.Font("Proxima Nova Rg", 11.25F);
            this._TargetDatabaseCmBx.FormattingEnabled = true;
            this._TargetDatabaseCmBx.Location = new System.Drawing.Point(66, 46);
            this._TargetDatabaseCmBx.Name = "_TargetDatabaseCmBx";
            this._TargetDatabaseCmBx.Size = new System.Drawing.Size(300, 25);
            this._TargetDatabaseCmBx.TabIndex = 2;
            this._TargetDatabaseCmBx.Text = lblSelectTargetDB;
            this._TargetDatabaseCmBx.Enter += new System.EventHandler(this.Combobox_Enter);
            this._TargetDatabaseCmBx.Leave += new System.EventHandler(this.Combobox_Leave);
            // 
            // _TargetServerCmBx
            // 
            this._TargetServerCmBx.Font = new System.Drawing.Font("Proxima Nova Rg", 11.25F);
            this._TargetServerCmBx.FormattingEnabled = true;
            this._TargetServerCmBx.Location = new System.Drawing.Point(66, 20);
            this._TargetServerCmBx.Name = "_TargetServerCmBx";
            this._TargetServerCmBx.Size = new System.Drawing.Size(300, 25);
            this._TargetServerCmBx.TabIndex = 1;
            this._TargetServerCmBx.Text = "Select a server";
            this._TargetServerCmBx.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxWithToolTip_DrawItem);
            this._TargetServerCmBx.SelectionChangeCommitted += new System.EventHandler(this._TargetServerCmBx_SelectionChangeCommitted);
            this._TargetServerCmBx.DropDownClosed += new System.EventHandler(this.comboBoxWithToolTip_DropDownClosed);
            this._TargetServerCmBx.Click += new System.EventHandler(this._TargetServerCmBx_Click);
            this._TargetServerCmBx.Enter += new System.EventHandler(this.Combobox_Enter);
            this._TargetServerCmBx.Leave += new System.EventHandler(this.Combobox_Leave);
            // 
            // lblTarget
            // 
            this.lblTarget.AutoSize = true;
            this.lblTarget.Font = new System.Drawing.Font("Proxima Nova Cn Rg", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTarget.Location = new System.Drawing.Point(3, 20);
            this.lblTarget.Name = "lblTarget";
            this.lblTarget.Size = new System.Drawing.Size(42, 16);
            this.lblTarget.TabIndex = 0;
            this.lblTarget.Text = "Target";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.SourceServerInfoBtn);
            this.panel4.Controls.Add(this._SourcePrincipalCmBx);
            this.panel4.Controls.Add(this._SourcePrincipalTypeCmBx);
            this.panel4.Controls.Add(this._SourceServerCmBx);
            this.panel4.Controls.Add(this.lblSource);
            this.panel4.Location = new System.Drawing.Point(17, 68);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(405, 128);
            this.panel4.TabIndex = 4;
            // 
            // SourceServerInfoBtn
            // 
            this.SourceServerInfoBtn.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.SourceServerInfoBtn.FlatAppearance.BorderSize = 0;
            this.SourceServerInfoBtn.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.SourceServerInfoBtn.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.SourceServerInfoBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SourceServerInfoBtn.Font = new System.Drawing.Font("Proxima Nova Rg", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SourceServerInfoBtn.Image = ((System.Drawing.Image)(resources.GetObject("SourceServerInfoBtn.Image")));
            this.SourceServerInfoBtn.Location = new System.Drawing.Point(361, 13);
            this.SourceServerInfoBtn.Margin = new System.Windows.Forms.Padding(4);
            this.SourceServerInfoBtn.Name = "SourceServerInfoBtn";
            this.SourceServerInfoBtn.Size = new System.Drawing.Size(36, 34);
            this.SourceServerInfoBtn.TabIndex = 4;
            this.toolTip1.SetToolTip(this.SourceServerInfoBtn, "Connect To Server");
            this.SourceServerInfoBtn.UseVisualStyleBackColor = true;
            this.SourceServerInfoBtn.Click += new System.EventHandler(this.SourceServerInfoBtn_Click);
            // 
            // _SourcePrincipalCmBx
            // 
            this._SourcePrincipalCmBx.Font = new System.Drawing.Font("Proxima Nova Rg", 11.25F);
            this._SourcePrincipalCmBx.FormattingEnabled = true;
            this._SourcePrincipalCmBx.Location = new System.Drawing.Point(59, 75);
            this._SourcePrincipalCmBx.Name = "_SourcePrincipalCmBx";
            this._SourcePrincipalCmBx.Size = new System.Drawing.Size(300, 25);
            this._SourcePrincipalCmBx.TabIndex = 3;
            this._SourcePrincipalCmBx.Text = lblSelectPrincipal;
            this._SourcePrincipalCmBx.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxWithToolTip_DrawItem);
            this._SourcePrincipalCmBx.SelectedIndexChanged += new System.EventHandler(this._SourcePrincipalCmBx_SelectionChangeCommitted);
            this._SourcePrincipalCmBx.DropDownClosed += new System.EventHandler(this.comboBoxWithToolTip_DropDownClosed);
            this._SourcePrincipalCmBx.Enter += new System.EventHandler(this.Combobox_Enter);
            this._SourcePrincipalCmBx.Leave += new System.EventHandler(this.Combobox_Leave);
            // 
            // _SourcePrincipalTypeCmBx
            // 
            this._SourcePrincipalTypeCmBx.Font = new System.Drawing.Font("Proxima Nova Rg", 11.25F);
            this._SourcePrincipalTypeCmBx.FormattingEnabled = true;
            this._SourcePrincipalTypeCmBx.Items.AddRange(new object[] {
            "Server login"});
            this._SourcePrincipalTypeCmBx.Location = new System.Drawing.Point(59, 47);
            this._SourcePrincipalTypeCmBx.Name = "_SourcePrincipalTypeCmBx";
            this._SourcePrincipalTypeCmBx.Size = new System.Drawing.Size(300, 25);
            this._SourcePrincipalTypeCmBx.TabIndex = 2;
            this._SourcePrincipalTypeCmBx.Text = lblSelectPrincipalType;
            this._SourcePrincipalTypeCmBx.SelectionChangeCommitted += new System.EventHandler(this._PrincipalTypeCmBx_SelectionChangeCommitted);
            this._SourcePrincipalTypeCmBx.Enter += new System.EventHandler(this.Combobox_Enter);
            this._SourcePrincipalTypeCmBx.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PrincipalTypeCmbx_KeyDown);
            this._SourcePrincipalTypeCmBx.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PrincipalTypeCmbx_KeyPress);
            this._SourcePrincipalTypeCmBx.Leave += new System.EventHandler(this.Combobox_Leave);
            // 
            // _SourceServerCmBx
            // 
            this._SourceServerCmBx.Font = new System.Drawing.Font("Proxima Nova Rg", 11.25F);
            this._SourceServerCmBx.FormattingEnabled = true;
            this._SourceServerCmBx.Location = new System.Drawing.Point(59, 20);
            this._SourceServerCmBx.Name = "_SourceServerCmBx";
            this._SourceServerCmBx.Size = new System.Drawing.Size(300, 25);
            this._SourceServerCmBx.TabIndex = 1;
            this._SourceServerCmBx.Text = "Select a server";
            this._SourceServerCmBx.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxWithToolTip_DrawItem);
            this._SourceServerCmBx.SelectionChangeCommitted += new System.EventHandler(this._SourceServerCmBx_SelectionChangeCommitted);
            this._SourceServerCmBx.DropDownClosed += new System.EventHandler(this.comboBoxWithToolTip_DropDownClosed);
            this._SourceServerCmBx.Click += new System.EventHandler(this._SourceServerCmBx_Click);
            this._SourceServerCmBx.Enter += new System.EventHandler(this.Combobox_Enter);
            this._SourceServerCmBx.Leave += new System.EventHandler(this.Combobox_Leave);
            // 
            // lblSource
            // 
            this.lblSource.AutoSize = true;
            this.lblSource.Font = new System.Drawing.Font("Proxima Nova Cn Rg", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSource.Location = new System.Drawing.Point(3, 20);
            this.lblSource.Name = "lblSource";
            this.lblSource.Size = new System.Drawing.Size(46, 16);
            this.lblSource.TabIndex = 0;
            this.lblSource.Text = "Source";
            // 
            // _ExecuteScriptBtn
            // 
            this._ExecuteScriptBtn.BackColor = System.Drawing.Color.WhiteSmoke;            
            this._ExecuteScriptBtn.FlatAppearance.BorderSize = 0;
            this._ExecuteScriptBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._ExecuteScriptBtn.Font = new System.Drawing.Font("Proxima Nova Lt", 10.2F);
            this._ExecuteScriptBtn.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this._ExecuteScriptBtn.Location = new System.Drawing.Point(230, 38);
            this._ExecuteScriptBtn.Name = "_ExecuteScriptBtn";
            this._ExecuteScriptBtn.Size = new System.Drawing.Size(107, 25);
            this._ExecuteScriptBtn.TabIndex = 3;
            this._ExecuteScriptBtn.Text = "Execute Script";
            this.toolTip1.SetToolTip(this._ExecuteScriptBtn, "Execute script");
            this._ExecuteScriptBtn.UseVisualStyleBackColor = false;
            this._ExecuteScriptBtn.Enabled = false;
            this._ExecuteScriptBtn.Click += new System.EventHandler(this._ExecuteScriptBtn_Click);
            // 
            // _SaveScriptBtn
            // 
            this._SaveScriptBtn.BackColor = System.Drawing.Color.WhiteSmoke;           
            this._SaveScriptBtn.FlatAppearance.BorderSize = 0;
            this._SaveScriptBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._SaveScriptBtn.Font = new System.Drawing.Font("Proxima Nova Lt", 10.2F);
            this._SaveScriptBtn.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this._SaveScriptBtn.Location = new System.Drawing.Point(135, 38);
            this._SaveScriptBtn.Name = "_SaveScriptBtn";
            this._SaveScriptBtn.Size = new System.Drawing.Size(89, 25);
            this._SaveScriptBtn.TabIndex = 2;
            this._SaveScriptBtn.Text = "Save Script";
            this.toolTip1.SetToolTip(this._SaveScriptBtn, "Save a script");
            this._SaveScriptBtn.UseVisualStyleBackColor = false;
            this._SaveScriptBtn.Enabled = false;
            this._SaveScriptBtn.Click += new System.EventHandler(this._SaveScriptBtn_Click);
            // 
            // _CreateScriptBtn
            // 
            this._CreateScriptBtn.BackColor = System.Drawing.Color.WhiteSmoke;            
            this._CreateScriptBtn.FlatAppearance.BorderSize = 0;
            this._CreateScriptBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._CreateScriptBtn.Font = new System.Drawing.Font("Proxima Nova Lt", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._CreateScriptBtn.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this._CreateScriptBtn.Location = new System.Drawing.Point(29, 38);
            this._CreateScriptBtn.Name = "_CreateScriptBtn";
            this._CreateScriptBtn.Size = new System.Drawing.Size(100, 25);
            this._CreateScriptBtn.TabIndex = 1;
            this._CreateScriptBtn.Text = "Create Script";
            this.toolTip1.SetToolTip(this._CreateScriptBtn, "Create a script");
            this._CreateScriptBtn.UseVisualStyleBackColor = false;
            this._CreateScriptBtn.Enabled = false;
            this._CreateScriptBtn.Click += new System.EventHandler(this._CreateScriptBtn_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "sql";
            this.saveFileDialog1.Filter = "SQL files (*.sql)|*.sql|All files (*.*)|*.*";
            // 
            // Form_Dashboard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(969, 634);
            this.Controls.Add(this.pnlDashboard);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Form_Dashboard";
            this.Padding = new System.Windows.Forms.Padding(0, 30, 0, 0);
            this.Text = "Home";
            this.pnlDashboard.ResumeLayout(false);
            this.panelhelp.ResumeLayout(false);
            this.panelhelp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
