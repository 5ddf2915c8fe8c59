/*
 * Edits the values held in formParam: Load copies them into the controls, OK validates the input
 * and writes it back, and Cancel leaves formParam as it was. Validation checks the domain, each
 * ';'-separated IP through Utils.IsValidIP, and rejects a row matching another row of the parent
 * list. The interval box is enabled only while Exchange Monitor is chosen.
 */
using System;
using System.Windows.Forms;

namespace UI
{
    /// <summary>
    /// Adds or edits one monitor row of the contacts settings list: domain, IP list (separated by
    /// ';'), Event Log Monitor or Exchange Monitor, and the check interval of an Exchange Monitor.
    /// ClientlessSettingsForm fills formParam before ShowDialog and reads it back on OK.
    /// </summary>
    public class EventLogMonitorForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// The mode only changes the window title; validation and saving work the same for both.
        /// </summary>
        public enum FormMode
        {
            ADD_MODE,
            EDIT_MODE
        }

        public class FormParam
        {
            public FormMode formMode;
            /// <summary>
            /// The row being edited, -1 when adding.
            /// </summary>
            public int selectedItemIndex = Utils.Constants.INVALID_SELECTED_ID;
            /// <summary>
            /// Read only for the duplicate check: column 0 is the domain, column 1 the type text
            /// and column 2 the IP list, so the type text must match the strings built in
            /// IsValidFields.
            /// </summary>
            public ListView parentListView;
            public int updatingIntervals = Utils.Constants.DEFAULT_UPDATING_INTERVALS;
            public string domainName = "";
            public bool IsELM = true;
            public string IP = "";
        }

        /// <summary>
        /// Must be set before the form loads; Load reads it unguarded, so a null value throws
        /// there.
        /// </summary>
        public FormParam formParam;

        public EventLogMonitorForm()
        {
            InitializeComponent();
        }

        private void EventLogMonitorForm_Load(object sender, EventArgs e)
        {
            if (formParam.formMode == FormMode.EDIT_MODE)
            {
                Text = "Edit Monitor";
            }
            txtDomain.Text = formParam.domainName;
            txtIP.Text = formParam.IP;
            rbtnELM.Checked = formParam.IsELM;
            rbtnEM.Checked = !formParam.IsELM;
            // NumericUpDown rejects values outside 1..9999, so the stored interval is clamped
            // first: 0 shows as 1 and 20000 as 9999.
            numInterval.Value = Math.Max(numInterval.Minimum, Math.Min(numInterval.Maximum, formParam.updatingIntervals));
            // Set directly as well, since the radio handler only runs when a Checked value
            // actually changes.
            numInterval.Enabled = !formParam.IsELM;
        }

        private void rbtn_CheckedChanged(object sender, EventArgs e)
        {
            // The check interval belongs to Exchange Monitors only.
            numInterval.Enabled = rbtnEM.Checked;
        }

        private bool IsValidFields()
        {
            if (txtDomain.Text.Trim() == "")
            {
                MessageBox.Show(this, Properties.Resources.MSG_DNAME_CANNOT_EMPTY, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtDomain.Text = "";
                txtDomain.Focus();
                return false;
            }

            // Exchange Monitors take IPv4 addresses only (IsValidIP gives 0 for IPv6 with isEM).
            string[] ipAddrs = txtIP.Text.Trim().Split(';');
            // Each piece is trimmed before the check; a trailing ';' yields an empty last piece
            // that is checked too.
            foreach (string ipAddr in ipAddrs)
            {
                // A result of 0 rejects the piece; the second argument passes whether Exchange
                // Monitor is chosen.
                if (0 == Utils.Utils.IsValidIP(ipAddr.Trim(), rbtnEM.Checked))
                {
                    MessageBox.Show(this, Properties.Resources.MSG_IP_INVALID, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtIP.Focus();
                    txtIP.SelectAll();
                    return false;
                }
            }

            // A row that is there already: same domain, type and IP list, except the edited row.
            string strType = rbtnELM.Checked ? "Event Log Monitor" : "Exchange Monitor";
            foreach (ListViewItem item in formParam.parentListView.Items)
            {
                if (item.Index != formParam.selectedItemIndex &&
                    item.Text.Trim().ToUpper() == txtDomain.Text.Trim().ToUpper() &&
                    item.SubItems[1].Text == strType &&
                    item.SubItems[2].Text.Trim() == txtIP.Text.Trim())
                {
                    MessageBox.Show(this, Properties.Resources.MSG_IP_OVERLAPPED, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtIP.Focus();
                    txtIP.SelectAll();
                    return false;
                }
            }
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The agent splits the IP list on ';' and takes each piece as it is: no spaces.
            txtIP.Text = txtIP.Text.Replace(" ", "");
            if (!IsValidFields())
            {
                return;
            }
            // formParam changes only after every check passes, so a rejected OK leaves it
            // untouched.
            formParam.domainName = txtDomain.Text.Trim();
            formParam.IP = txtIP.Text.Trim();
            formParam.IsELM = rbtnELM.Checked;
            // Written for both monitor types; the value lies within 1..9999, so the conversion
            // cannot overflow.
            formParam.updatingIntervals = Convert.ToInt32(numInterval.Value);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label lblDomain;
        private System.Windows.Forms.TextBox txtDomain;
        private System.Windows.Forms.Label lblIP;
        private System.Windows.Forms.TextBox txtIP;
        private System.Windows.Forms.RadioButton rbtnELM;
        private System.Windows.Forms.RadioButton rbtnEM;
        private System.Windows.Forms.Label lblInterval;
        private System.Windows.Forms.NumericUpDown numInterval;
        private System.ComponentModel.IContainer components = null;

        #region Windows Forms Designer generated code

        /// <summary>
        /// CancelButton makes Esc close as Cancel; the designer's interval of 40 is replaced in
        /// Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.lblDomain = new System.Windows.Forms.Label();
            this.txtDomain = new System.Windows.Forms.TextBox();
            this.lblIP = new System.Windows.Forms.Label();
            this.txtIP = new System.Windows.Forms.TextBox();
            this.rbtnELM = new System.Windows.Forms.RadioButton();
            this.rbtnEM = new System.Windows.Forms.RadioButton();
            this.lblInterval = new System.Windows.Forms.Label();
            this.numInterval = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.numInterval)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(371, 63);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(93, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(371, 22);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(93, 23);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lblDomain
            // 
            this.lblDomain.AutoSize = true;
            this.lblDomain.Location = new System.Drawing.Point(19, 26);
            this.lblDomain.Name = "lblDomain";
            this.lblDomain.Text = "Domain Name:";
            // 
            // txtDomain
            // 
            this.txtDomain.Location = new System.Drawing.Point(130, 24);
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Size = new System.Drawing.Size(220, 20);
            this.txtDomain.TabIndex = 0;
            // 
            // lblIP
            // 
            this.lblIP.AutoSize = true;
            this.lblIP.Location = new System.Drawing.Point(19, 56);
            this.lblIP.Name = "lblIP";
            this.lblIP.Text = "IP Addresses (a;b):";
            // 
            // txtIP
            // 
            this.txtIP.Location = new System.Drawing.Point(130, 54);
            this.txtIP.Name = "txtIP";
            this.txtIP.Size = new System.Drawing.Size(220, 20);
            this.txtIP.TabIndex = 1;
            // 
            // rbtnELM
            // 
            this.rbtnELM.AutoSize = true;
            this.rbtnELM.Location = new System.Drawing.Point(22, 88);
            this.rbtnELM.Name = "rbtnELM";
            this.rbtnELM.TabIndex = 2;
            this.rbtnELM.Text = "Event Log Monitor";
            this.rbtnELM.UseVisualStyleBackColor = true;
            this.rbtnELM.CheckedChanged += new System.EventHandler(this.rbtn_CheckedChanged);
            // 
            // rbtnEM
            // 
            this.rbtnEM.AutoSize = true;
            this.rbtnEM.Location = new System.Drawing.Point(180, 88);
            this.rbtnEM.Name = "rbtnEM";
            this.rbtnEM.TabIndex = 3;
            this.rbtnEM.Text = "Exchange Monitor";
            this.rbtnEM.UseVisualStyleBackColor = true;
            this.rbtnEM.CheckedChanged += new System.EventHandler(this.rbtn_CheckedChanged);
            // 
            // lblInterval
            // 
            this.lblInterval.AutoSize = true;
            this.lblInterval.Location = new System.Drawing.Point(19, 122);
            this.lblInterval.Name = "lblInterval";
            this.lblInterval.Text = "Session Check Interval:";
            // 
            // numInterval
            // 
            this.numInterval.Location = new System.Drawing.Point(150, 120);
            this.numInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numInterval.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.numInterval.Name = "numInterval";
            this.numInterval.Size = new System.Drawing.Size(80, 20);
            this.numInterval.TabIndex = 4;
            this.numInterval.Value = new decimal(new int[] { 40, 0, 0, 0 });
            // 
            // EventLogMonitorForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(488, 160);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblDomain);
            this.Controls.Add(this.txtDomain);
            this.Controls.Add(this.lblIP);
            this.Controls.Add(this.txtIP);
            this.Controls.Add(this.rbtnELM);
            this.Controls.Add(this.rbtnEM);
            this.Controls.Add(this.lblInterval);
            this.Controls.Add(this.numInterval);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventLogMonitorForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Monitor";
            this.Load += new System.EventHandler(this.EventLogMonitorForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numInterval)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
