/*
 * Shows the About dialog and, when it loads, replaces the label's designer text with a heading,
 * the entry assembly's version and, if the assembly defines one, its description attribute.
 */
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
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            string strVersion = entryAssembly.GetName().Version.ToString();

            string strDesc = "";
            if (Attribute.IsDefined(entryAssembly, typeof(AssemblyDescriptionAttribute)))
            {
                AssemblyDescriptionAttribute descriptionAttribute = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(entryAssembly, typeof(AssemblyDescriptionAttribute));
                strDesc = descriptionAttribute.Description;
            }
            if (!string.IsNullOrEmpty(strDesc))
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
