using System.ServiceProcess;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            // The name ProjectInstaller installs the service under.
            this.ServiceName = "jalsavel";
        }
    }
}
