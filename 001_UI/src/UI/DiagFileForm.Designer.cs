using System;
using System.Windows.Forms;

namespace UI
{
    public partial class DiagFileForm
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.textBoxSelectComps = new System.Windows.Forms.TextBox();
            this.textBoxVerRequired = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.labelClient = new System.Windows.Forms.Label();
            this.labelExMon = new System.Windows.Forms.Label();
            this.labelELM = new System.Windows.Forms.Label();
            this.labelAgent = new System.Windows.Forms.Label();
            this.numUpDownExMon = new System.Windows.Forms.NumericUpDown();
            this.numUpDownELM = new System.Windows.Forms.NumericUpDown();
            this.numUpDownAgent = new System.Windows.Forms.NumericUpDown();
            this.textBoxClientIP = new System.Windows.Forms.TextBox();
            this.checkBoxClient = new System.Windows.Forms.CheckBox();
            this.checkBoxEXMON = new System.Windows.Forms.CheckBox();
            this.checkBoxELM = new System.Windows.Forms.CheckBox();
            this.checkBoxAgent = new System.Windows.Forms.CheckBox();
            this.BtnRetrieve = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDownExMon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDownELM)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDownAgent)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.textBoxSelectComps);
            this.groupBox1.Controls.Add(this.textBoxVerRequired);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.labelClient);
            this.groupBox1.Controls.Add(this.labelExMon);
            this.groupBox1.Controls.Add(this.labelELM);
            this.groupBox1.Controls.Add(this.labelAgent);
            this.groupBox1.Controls.Add(this.numUpDownExMon);
            this.groupBox1.Controls.Add(this.numUpDownELM);
            this.groupBox1.Controls.Add(this.numUpDownAgent);
            this.groupBox1.Controls.Add(this.textBoxClientIP);
            this.groupBox1.Controls.Add(this.checkBoxClient);
            this.groupBox1.Controls.Add(this.checkBoxEXMON);
            this.groupBox1.Controls.Add(this.checkBoxELM);
            this.groupBox1.Controls.Add(this.checkBoxAgent);
            this.groupBox1.Location = new System.Drawing.Point(12, 9);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(364, 228);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select SSO Components";
            // 
            // textBoxSelectComps
            // 
            this.textBoxSelectComps.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxSelectComps.Location = new System.Drawing.Point(10, 21);
            this.textBoxSelectComps.Multiline = true;
            this.textBoxSelectComps.Name = "textBoxSelectComps";
            this.textBoxSelectComps.ReadOnly = true;
            this.textBoxSelectComps.Size = new System.Drawing.Size(341, 27);
            this.textBoxSelectComps.TabIndex = 1;
            // 
            // textBoxVerRequired
            // 
            this.textBoxVerRequired.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxVerRequired.Location = new System.Drawing.Point(16, 192);
            this.textBoxVerRequired.Multiline = true;
            this.textBoxVerRequired.Name = "textBoxVerRequired";
            this.textBoxVerRequired.ReadOnly = true;
            this.textBoxVerRequired.Size = new System.Drawing.Size(333, 31);
            this.textBoxVerRequired.TabIndex = 14;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 165);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = " IP Address:";
            // 
            // labelClient
            // 
            this.labelClient.Location = new System.Drawing.Point(249, 143);
            this.labelClient.Name = "labelClient";
            this.labelClient.Size = new System.Drawing.Size(108, 13);
            this.labelClient.TabIndex = 11;
            this.labelClient.Text = AVAILABLE;
            // 
            // labelExMon
            // 
            this.labelExMon.Location = new System.Drawing.Point(249, 116);
            this.labelExMon.Name = "labelExMon";
            this.labelExMon.Size = new System.Drawing.Size(108, 13);
            this.labelExMon.TabIndex = 9;
            this.labelExMon.Text = AVAILABLE;
            // 
            // labelELM
            // 
            this.labelELM.Location = new System.Drawing.Point(249, 89);
            this.labelELM.Name = "labelELM";
            this.labelELM.Size = new System.Drawing.Size(108, 13);
            this.labelELM.TabIndex = 6;
            this.labelELM.Text = AVAILABLE;
            // 
            // labelAgent
            // 
            this.labelAgent.Location = new System.Drawing.Point(249, 62);
            this.labelAgent.Name = "labelAgent";
            this.labelAgent.Size = new System.Drawing.Size(108, 13);
            this.labelAgent.TabIndex = 3;
            this.labelAgent.Text = AVAILABLE;
            // 
            // numUpDownExMon
            // 
            this.numUpDownExMon.Location = new System.Drawing.Point(155, 114);
            this.numUpDownExMon.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.numUpDownExMon.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numUpDownExMon.Name = "numUpDownExMon";
            this.numUpDownExMon.Size = new System.Drawing.Size(84, 20);
            this.numUpDownExMon.TabIndex = 8;
            this.numUpDownExMon.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // numUpDownELM
            // 
            this.numUpDownELM.Location = new System.Drawing.Point(155, 87);
            this.numUpDownELM.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.numUpDownELM.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numUpDownELM.Name = "numUpDownELM";
            this.numUpDownELM.Size = new System.Drawing.Size(84, 20);
            this.numUpDownELM.TabIndex = 5;
            this.numUpDownELM.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // numUpDownAgent
            // 
            this.numUpDownAgent.Location = new System.Drawing.Point(155, 59);
            this.numUpDownAgent.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.numUpDownAgent.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numUpDownAgent.Name = "numUpDownAgent";
            this.numUpDownAgent.Size = new System.Drawing.Size(84, 20);
            this.numUpDownAgent.TabIndex = 2;
            this.numUpDownAgent.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // textBoxClientIP
            // 
            this.textBoxClientIP.Location = new System.Drawing.Point(97, 163);
            this.textBoxClientIP.Name = "textBoxClientIP";
            this.textBoxClientIP.Size = new System.Drawing.Size(142, 20);
            this.textBoxClientIP.TabIndex = 13;
            // 
            // checkBoxClient
            // 
            this.checkBoxClient.AutoSize = true;
            this.checkBoxClient.Location = new System.Drawing.Point(10, 140);
            this.checkBoxClient.Name = "checkBoxClient";
            this.checkBoxClient.Size = new System.Drawing.Size(77, 17);
            this.checkBoxClient.TabIndex = 10;
            this.checkBoxClient.Text = "SSO Client";
            this.checkBoxClient.UseVisualStyleBackColor = true;
            // 
            // checkBoxEXMON
            // 
            this.checkBoxEXMON.AutoSize = true;
            this.checkBoxEXMON.Location = new System.Drawing.Point(10, 114);
            this.checkBoxEXMON.Name = "checkBoxEXMON";
            this.checkBoxEXMON.Size = new System.Drawing.Size(137, 17);
            this.checkBoxEXMON.TabIndex = 7;
            this.checkBoxEXMON.Text = "SSO Exchange Monitor";
            this.checkBoxEXMON.UseVisualStyleBackColor = true;
            // 
            // checkBoxELM
            // 
            this.checkBoxELM.AutoSize = true;
            this.checkBoxELM.Location = new System.Drawing.Point(10, 87);
            this.checkBoxELM.Name = "checkBoxELM";
            this.checkBoxELM.Size = new System.Drawing.Size(138, 17);
            this.checkBoxELM.TabIndex = 4;
            this.checkBoxELM.Text = "SSO Event Log Monitor";
            this.checkBoxELM.UseVisualStyleBackColor = true;
            // 
            // checkBoxAgent
            // 
            this.checkBoxAgent.AutoSize = true;
            this.checkBoxAgent.Location = new System.Drawing.Point(10, 59);
            this.checkBoxAgent.Name = "checkBoxAgent";
            this.checkBoxAgent.Size = new System.Drawing.Size(79, 17);
            this.checkBoxAgent.TabIndex = 0;
            this.checkBoxAgent.Text = "SSO Agent";
            this.checkBoxAgent.UseVisualStyleBackColor = true;
            // 
            // BtnRetrieve
            // 
            this.BtnRetrieve.Location = new System.Drawing.Point(313, 241);
            this.BtnRetrieve.Name = "BtnRetrieve";
            this.BtnRetrieve.Size = new System.Drawing.Size(63, 25);
            this.BtnRetrieve.TabIndex = 1;
            this.BtnRetrieve.Text = "Download";
            this.BtnRetrieve.UseVisualStyleBackColor = true;
            this.BtnRetrieve.Click += new System.EventHandler(this.BtnRetrieve_Click);
            // 
            // DiagFileForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(387, 273);
            this.Controls.Add(this.BtnRetrieve);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DiagFileForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Download Diagnostic Log Files";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDownExMon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDownELM)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDownAgent)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private GroupBox groupBox1;
        private TextBox textBoxClientIP;
        private CheckBox checkBoxClient;
        private CheckBox checkBoxEXMON;
        private CheckBox checkBoxELM;
        private CheckBox checkBoxAgent;
        private NumericUpDown numUpDownExMon;
        private NumericUpDown numUpDownELM;
        private NumericUpDown numUpDownAgent;
        private System.Windows.Forms.Button BtnRetrieve;
        private Label labelClient;
        private Label labelExMon;
        private Label labelELM;
        private Label labelAgent;
        private Label label1;
        private TextBox textBoxVerRequired;
        private TextBox textBoxSelectComps;
    }
}
