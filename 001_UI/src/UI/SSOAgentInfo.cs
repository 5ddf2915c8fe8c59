/*
 * Dialog that edits the agent settings kept in SSOConfig.xml: a cache data time in seconds and
 * which event log API to use. On load it reads both values from the file if the file exists. OK
 * validates the cache time, rewrites the whole file, and then sends a load command through the
 * main form so the agent picks up the new values. The dialog closes only if that command succeeds.
 * The file name is relative, so it resolves against the process's current directory.
 */
using System;
using System.Windows.Forms;
using System.Configuration;
using System.Xml;
using System.IO;

namespace UI
{
    public class SSOAgentInfo : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;

        public SSOAgentInfo()
        {
            InitializeComponent();
            //adjust control depend on right.
            if (MainForm.getMainForm().m_rightModifyConfig == Model.Right.ReadOnly)
            {
                // Only OK is disabled for a ReadOnly right; the fields stay editable, but nothing
                // can be saved.
                btnOK.Enabled = false;
            }
            string szCulture = ConfigurationManager.AppSettings["SSOToolCulture"];
            // An empty or missing setting keeps the current resource culture; otherwise it changes
            // the culture for every later Properties.Resources lookup.
            if (szCulture != null && szCulture != "")
            {
                UI.Properties.Resources.Culture = new System.Globalization.CultureInfo(szCulture);
            }

        }

        // This form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        /// 

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblCacheDataTime;
        private System.Windows.Forms.TextBox cacheDataTextBox;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioButtonAPINew;
        private System.Windows.Forms.RadioButton radioButtonAPIDefault;
        private System.Windows.Forms.Button button1;
        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblCacheDataTime = new System.Windows.Forms.Label();
            this.cacheDataTextBox = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.button1 = new System.Windows.Forms.Button();
            this.radioButtonAPINew = new System.Windows.Forms.RadioButton();
            this.radioButtonAPIDefault = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(147, 332);
            this.btnOK.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(112, 35);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.OKBtn_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(368, 332);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(112, 35);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.lblCacheDataTime);
            this.groupBox1.Controls.Add(this.cacheDataTextBox);
            this.groupBox1.Location = new System.Drawing.Point(43, 26);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(566, 100);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(324, 42);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(69, 20);
            this.label1.TabIndex = 7;
            this.label1.Text = "seconds";
            // 
            // lblCacheDataTime
            // 
            this.lblCacheDataTime.AutoSize = true;
            this.lblCacheDataTime.Location = new System.Drawing.Point(63, 42);
            this.lblCacheDataTime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblCacheDataTime.Name = "lblCacheDataTime";
            this.lblCacheDataTime.Size = new System.Drawing.Size(132, 20);
            this.lblCacheDataTime.TabIndex = 6;
            this.lblCacheDataTime.Text = "Cache Data Time";
            // 
            // cacheDataTextBox
            // 
            this.cacheDataTextBox.Location = new System.Drawing.Point(207, 37);
            this.cacheDataTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cacheDataTextBox.Name = "cacheDataTextBox";
            this.cacheDataTextBox.Size = new System.Drawing.Size(106, 26);
            this.cacheDataTextBox.TabIndex = 5;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.button1);
            this.groupBox2.Controls.Add(this.radioButtonAPINew);
            this.groupBox2.Controls.Add(this.radioButtonAPIDefault);
            this.groupBox2.Location = new System.Drawing.Point(43, 157);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(566, 141);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Event Log Monitor";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(433, 56);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(115, 32);
            this.button1.TabIndex = 3;
            this.button1.Text = "Learn More";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // radioButtonAPINew
            // 
            this.radioButtonAPINew.AutoSize = true;
            this.radioButtonAPINew.Location = new System.Drawing.Point(67, 88);
            this.radioButtonAPINew.Name = "radioButtonAPINew";
            this.radioButtonAPINew.Size = new System.Drawing.Size(273, 24);
            this.radioButtonAPINew.TabIndex = 2;
            this.radioButtonAPINew.TabStop = true;
            this.radioButtonAPINew.Text = "Microsoft Windows Event Log API";
            this.radioButtonAPINew.UseVisualStyleBackColor = true;
            // 
            // radioButtonAPIDefault
            // 
            this.radioButtonAPIDefault.AutoSize = true;
            this.radioButtonAPIDefault.Location = new System.Drawing.Point(67, 41);
            this.radioButtonAPIDefault.Name = "radioButtonAPIDefault";
            this.radioButtonAPIDefault.Size = new System.Drawing.Size(301, 24);
            this.radioButtonAPIDefault.TabIndex = 1;
            this.radioButtonAPIDefault.TabStop = true;
            this.radioButtonAPIDefault.Text = "Microsoft Event Logging API (Default)";
            this.radioButtonAPIDefault.UseVisualStyleBackColor = true;
            // 
            // SSOAgentInfo
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(688, 409);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "SSOAgentInfo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SSO Agent Info";
            this.Load += new System.EventHandler(this.SSOAgentInfo_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private void SSOAgentInfo_Load(object sender, System.EventArgs e)
        {
            // Without the file, the text box stays empty and neither radio button is checked.
            if (System.IO.File.Exists("SSOConfig.xml"))
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the load from fetching external resources, such as a DTD,
                // that the file refers to.
                doc.XmlResolver = null;
                try
                {
                    doc.Load("SSOConfig.xml");
                    XmlNode rootNode = doc.SelectSingleNode("SSOConfig");
                    if (rootNode != null)
                    {
                        XmlNode CacheDataTimeNode = rootNode.SelectSingleNode("CacheDataTime");
                        // A missing CacheDataTime element throws here and the catch below logs it,
                        // so the API choice is then not read either.
                        cacheDataTextBox.Text = CacheDataTimeNode.InnerText;

                        XmlNode EnableAPIV2Node = rootNode.SelectSingleNode("EnableAPIV2");
                        if (EnableAPIV2Node != null)
                        {

                            // Only the exact text "1" selects the newer API; "0", "true" or any
                            // other text selects the default.
                            if (EnableAPIV2Node.InnerText == "1")
                            {
                                radioButtonAPINew.Checked = true;
                            }
                            else
                            {
                                radioButtonAPIDefault.Checked = true;
                            }
                        }
                        else
                        {
                            radioButtonAPIDefault.Checked = true;
                        }
                            

                    }


                }
                catch (Exception ex)
                {
                    // Errors are only logged, and the dialog still opens with whatever fields were
                    // filled before the error.
                    Utils.Log.log("Exception occurred while loading cache data timeout. Detailed:{0}",
                                                                             ex.Message);
                }

            }

        }

        /// <summary>
        /// Accepts whole numbers of at least 60: "60" and "3600" pass, while "59", "abc", "" and
        /// values too large for an int fail.
        /// </summary>
        bool IsValidCacheTime(string szCacheTime)
        {
            bool fResult = true;
            int cacheTime = -1;
            try
            {
                cacheTime = System.Convert.ToInt32(szCacheTime);
                if (cacheTime < 60)
                {
                    fResult = false;
                }
            }
            catch (System.Exception )
            {
                fResult = false;
            }

            return fResult;
        }

        /// <summary>
        /// Builds a fresh document holding only the two elements, so any other content in
        /// SSOConfig.xml is replaced; any error returns false instead of throwing.
        /// </summary>
        public bool saveAgentConfiguration()
        {
            //save the configuration of ssoagent
            bool ret = true;

            try
            {
                XmlDocument doc = new XmlDocument();
                XmlNode nodeDecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                doc.AppendChild(nodeDecl);

                XmlNode rootNode = doc.CreateElement("SSOConfig");
                doc.AppendChild(rootNode);


                XmlNode CacheDataTimeNode = doc.CreateElement("CacheDataTime");
                // The raw text is written, including surrounding spaces, because OKBtn_Click trims
                // only for the check.
                CacheDataTimeNode.InnerText = this.cacheDataTextBox.Text;
                rootNode.AppendChild(CacheDataTimeNode);

                XmlNode EnableAPIV2Node = doc.CreateElement("EnableAPIV2");
                if (radioButtonAPINew.Checked)
                {
                    // Writes "1" or "0", the same values SSOAgentInfo_Load reads back.
                    EnableAPIV2Node.InnerText = "1";
                }else
                {
                    EnableAPIV2Node.InnerText = "0";
                }
                rootNode.AppendChild(EnableAPIV2Node);
                doc.Save("SSOConfig.xml");
            }
            catch (System.Exception)
            {
                ret = false;
            }

            return ret;

        }

        private void OKBtn_Click(object sender, System.EventArgs e)
        {

            // The check runs on the trimmed text before anything is written.
            if (!IsValidCacheTime(cacheDataTextBox.Text.Trim()))
            {
                System.Windows.Forms.MessageBox.Show(this, UI.Properties.Resources.MSG_CACHE_DATA_SIZE,
                                                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cacheDataTextBox.Focus();
                cacheDataTextBox.SelectAll();
                return;
            }
                
            //save the agent cache information
            //notify SSOAgent to load the cache information.
            if (saveAgentConfiguration())
            {
                // The agent is notified only after the file has been saved.
                SendLoadAgentInfoCmdToSSOAgent();
            }
            else
            {
                Utils.Log.log(UI.Properties.Resources.MSG_FAILED_SAVE_SSOAGENT_DATA_SETTINGS);
                System.Windows.Forms.MessageBox.Show(this, UI.Properties.Resources.MSG_FAILED_SAVE_SSOAGENT_DATA_SETTINGS,
                                                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
           

        }


        /// <summary>
        /// Success depends only on the boolean returned by SendCmdToSSOAgent; the command is "load
        /// agentinfo" followed by CR LF.
        /// </summary>
        private bool SendLoadAgentInfoCmdToSSOAgent()
        {
            bool fResult = false;
            MainForm mainForm = MainForm.getMainForm();
            String szCmd = "load agentinfo\r\n";
            String ack;
            String szDetail = "";
             // If no main form is available, fResult stays false and the failure message is shown.
             if (mainForm != null)
             {
                 fResult = mainForm.SendCmdToSSOAgent(szCmd, out ack, out szDetail);
             }

            // Response from SSOAgent.
             if (!fResult)
            {
                String szMessage = UI.Properties.Resources.MSG_NOTIFY_LOAD_SSOAGENT_DATA_FAILED;
                System.Windows.Forms.MessageBox.Show(this, szMessage,
                                                     this.Text, 
                                                     MessageBoxButtons.OK, 
                                                     MessageBoxIcon.Error);
                Utils.Log.log("{0}. Detail:{1}", szMessage, szDetail);
            }
            else
            {
                Utils.Log.log("Notified SSO Agent to load cache data value");
                // Closes only after a successful notification; on failure the dialog stays open
                // even though the file is already saved.
                Close();
            }

            return fResult;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Opens the help page through the shell's default handler.
            System.Diagnostics.Process.Start("https://docs.example/help/en-US/index_CSH.html#100");
        }


    }

}
