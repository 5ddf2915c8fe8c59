using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace jalsavel
{
    /// <summary>
    /// The attribute makes installer tools such as InstallUtil run this class when the assembly is
    /// installed.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private IContainer components;
        private ServiceProcessInstaller wagProcessInstaller1;
        private ServiceInstaller wagInstaller1;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // InitializeComponent never assigns components, so it can still be null here.
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.wagProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.wagInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // wagProcessInstaller1
            // 
            this.wagProcessInstaller1.Password = null;
            this.wagProcessInstaller1.Username = null;
            // 
            // wagInstaller1
            // 
            this.wagInstaller1.Description = "Authentication Gateway allows SyriRio devices to use Active Directory to authe" +
                "nticate users.";
            this.wagInstaller1.DisplayName = "SyriRio Authentication Gateway";
            this.wagInstaller1.ServiceName = "jalsavel";
            this.wagInstaller1.StartType = ServiceStartMode.Automatic;

            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
																					  this.wagProcessInstaller1,
																					  this.wagInstaller1});
        }

        public ProjectInstaller()
        {
            // This call is required by the Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Called after the installer's Install, Uninstall, Commit or Rollback
        /// method is invoked. Commit from Installer is overrided here to start
        /// the service after installation(Default: stop/disable)
        /// </summary>
        /// <param name="mySavedState"> The state saved by the installation</param>
        public override void Commit(IDictionary mySavedState)
        {
            base.Commit(mySavedState);
            System.ServiceProcess.ServiceController controller = new System.ServiceProcess.ServiceController();
            controller.ServiceName = "jalsavel";

            // The Automatic start type only applies at boot, so Commit starts the service now. A
            // service in any state other than Stopped is left as it is.
            if (controller.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
            {
                // Commit waits up to 30 seconds for the service to report Running. A start failure
                // or a timeout is written to the console and the install still completes; other
                // exceptions propagate.
                try
                {
                    // start the service after installation
                    controller.Start();
                    // allows service to reach appropriate status  
                    controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
                catch (System.InvalidOperationException)
                {
                    Console.WriteLine("Could not start the Alerter service.");
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    Console.WriteLine("Could not start the Alerter service.");
                }
            }
            controller.Dispose();
        }
    }
}
