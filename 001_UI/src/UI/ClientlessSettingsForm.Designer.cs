namespace UI
{
    partial class ClientlessSettingsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientlessSettingsForm));
            this.listViewELM = new System.Windows.Forms.ListView();
            this.columnHeaderDomainName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderType = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderIP = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderCheckInterval = new System.Windows.Forms.ColumnHeader();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonEdit = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonUp = new System.Windows.Forms.Button();
            this.listViewPriority = new System.Windows.Forms.ListView();
            this.columnHeaderEnabled = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderPriority = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.buttonDown = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkbxEnableAD = new System.Windows.Forms.CheckBox();
            this.buttonPort = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewELM
            // 
            this.listViewELM.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderDomainName,
            this.columnHeaderType,
            this.columnHeaderIP,
            this.columnHeaderCheckInterval});
            this.listViewELM.FullRowSelect = true;
            this.listViewELM.GridLines = true;
            this.listViewELM.Location = new System.Drawing.Point(10, 51);
            this.listViewELM.Name = "listViewELM";
            this.listViewELM.Size = new System.Drawing.Size(457, 141);
            this.listViewELM.TabIndex = 0;
            this.listViewELM.UseCompatibleStateImageBehavior = false;
            this.listViewELM.View = System.Windows.Forms.View.Details;
            this.listViewELM.DoubleClick += new System.EventHandler(this.OnELMDoubleClick);
            this.listViewELM.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.OnItemSelectChanged);
            // 
            // columnHeaderDomainName
            // 
            this.columnHeaderDomainName.Text = "Domain Name";
            this.columnHeaderDomainName.Width = 78;
            // 
            // columnHeaderType
            // 
            this.columnHeaderType.Text = "Type";
            this.columnHeaderType.Width = 80;
            // 
            // columnHeaderIP
            // 
            this.columnHeaderIP.Text = "IP Addresses";
            this.columnHeaderIP.Width = 167;
            // 
            // columnHeaderCheckInterval
            // 
            this.columnHeaderCheckInterval.Text = "Session Check Interval";
            this.columnHeaderCheckInterval.Width = 127;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new System.Drawing.Point(93, 211);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 1;
            this.buttonAdd.Text = "Add...";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonEdit
            // 
            this.buttonEdit.Location = new System.Drawing.Point(201, 211);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Size = new System.Drawing.Size(75, 23);
            this.buttonEdit.TabIndex = 2;
            this.buttonEdit.Text = "Edit...";
            this.buttonEdit.UseVisualStyleBackColor = true;
            this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Location = new System.Drawing.Point(309, 211);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(75, 23);
            this.buttonDelete.TabIndex = 3;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.buttonDelete);
            this.groupBox1.Controls.Add(this.buttonEdit);
            this.groupBox1.Controls.Add(this.buttonAdd);
            this.groupBox1.Controls.Add(this.listViewELM);
            this.groupBox1.Location = new System.Drawing.Point(16, 224);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(478, 247);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Contact Domains";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(338, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Specify the domains for the Event Log Monitor and Exchange Monitor.";
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(293, 477);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(395, 477);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonUp
            // 
            this.buttonUp.Location = new System.Drawing.Point(388, 37);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(83, 23);
            this.buttonUp.TabIndex = 6;
            this.buttonUp.Text = "Up";
            this.buttonUp.UseVisualStyleBackColor = true;
            this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
            // 
            // listViewPriority
            // 
            this.listViewPriority.CheckBoxes = true;
            this.listViewPriority.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderEnabled,
            this.columnHeaderPriority,
            this.columnHeaderName});
            this.listViewPriority.FullRowSelect = true;
            this.listViewPriority.HideSelection = false;
            this.listViewPriority.Location = new System.Drawing.Point(16, 24);
            this.listViewPriority.MultiSelect = false;
            this.listViewPriority.Name = "listViewPriority";
            this.listViewPriority.Size = new System.Drawing.Size(359, 105);
            this.listViewPriority.TabIndex = 5;
            this.listViewPriority.UseCompatibleStateImageBehavior = false;
            this.listViewPriority.View = System.Windows.Forms.View.Details;
            this.listViewPriority.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.OnPriorityItemChecked);
            this.listViewPriority.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnPriorityItemCheck);
            this.listViewPriority.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.OnPriorityItemSelectionChanged);
            // 
            // columnHeaderEnabled
            // 
            this.columnHeaderEnabled.Text = "Enabled";
            this.columnHeaderEnabled.Width = 80;
            // 
            // columnHeaderPriority
            // 
            this.columnHeaderPriority.Text = "Priority";
            this.columnHeaderPriority.Width = 80;
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 195;
            // 
            // buttonDown
            // 
            this.buttonDown.Location = new System.Drawing.Point(388, 67);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(83, 23);
            this.buttonDown.TabIndex = 7;
            this.buttonDown.Text = "Down";
            this.buttonDown.UseVisualStyleBackColor = true;
            this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chkbxEnableAD);
            this.groupBox2.Controls.Add(this.buttonPort);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.listViewPriority);
            this.groupBox2.Controls.Add(this.buttonDown);
            this.groupBox2.Controls.Add(this.buttonUp);
            this.groupBox2.Location = new System.Drawing.Point(14, 17);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(479, 186);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "SSO Agent Contacts";
            // 
            // chkbxEnableAD
            // 
            this.chkbxEnableAD.AutoSize = true;
            this.chkbxEnableAD.Location = new System.Drawing.Point(16, 161);
            this.chkbxEnableAD.Name = "chkbxEnableAD";
            this.chkbxEnableAD.Size = new System.Drawing.Size(261, 17);
            this.chkbxEnableAD.TabIndex = 10;
            this.chkbxEnableAD.Text = "Enable Active Directory Mode (not recommended)";
            this.chkbxEnableAD.UseVisualStyleBackColor = true;
            // 
            // buttonPort
            // 
            this.buttonPort.Location = new System.Drawing.Point(388, 106);
            this.buttonPort.Name = "buttonPort";
            this.buttonPort.Size = new System.Drawing.Size(83, 23);
            this.buttonPort.TabIndex = 9;
            this.buttonPort.Text = "Test SSO Port";
            this.buttonPort.UseVisualStyleBackColor = true;
            this.buttonPort.Click += new System.EventHandler(this.buttonPort_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 139);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(182, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "You must select at least one contact.";
            // 
            // ClientlessSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(508, 521);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClientlessSettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SSO Agent Contacts Settings";
            this.Load += new System.EventHandler(this.OnLoad);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView listViewELM;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonEdit;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ColumnHeader columnHeaderDomainName;
        private System.Windows.Forms.ColumnHeader columnHeaderCheckInterval;
        private System.Windows.Forms.ColumnHeader columnHeaderIP;
        private System.Windows.Forms.Button buttonUp;
        private System.Windows.Forms.ListView listViewPriority;
        private System.Windows.Forms.ColumnHeader columnHeaderEnabled;
        private System.Windows.Forms.ColumnHeader columnHeaderPriority;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.Button buttonDown;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ColumnHeader columnHeaderType;
        private System.Windows.Forms.Button buttonPort;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkbxEnableAD;
    }
}
