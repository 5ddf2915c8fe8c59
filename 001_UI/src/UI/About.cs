using System;
using System.Windows.Forms;
using System.Reflection;

namespace UI
{
    public partial class About : Form
    {
        public About()
        {
            InitializeComponent();
        }

        private void About_Load(object sender, EventArgs e)
        {
            Assembly myAss = Assembly.GetEntryAssembly();
            string strVersion = myAss.GetName().Version.ToString();

            string strDesc = "";
            if (Attribute.IsDefined(myAss, typeof(AssemblyDescriptionAttribute)))
            {
                AssemblyDescriptionAttribute ad = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(myAss, typeof(AssemblyDescriptionAttribute));
                strDesc = ad.Description;
            }
            if (strDesc != null && strDesc != "")
            {
                this.lblVersionInfo.Text = "SSO Agent Configuration Tool\n\n" + strVersion + ", " + strDesc;
            }
            else           
            {
                this.lblVersionInfo.Text = "SSO Agent Configuration Tool\n\n" + strVersion;
            }            
        }
    }
}
