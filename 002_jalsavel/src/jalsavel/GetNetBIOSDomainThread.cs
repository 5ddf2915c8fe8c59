using System;
using System.Globalization;
using System.ServiceProcess;
using System.Threading;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Started by MyStart when the domain could not be read: asks for it again every
        /// RETRY_SECONDS until it has it, then goes on with StartMainWork.
        /// </summary>
        public class GetNetBIOSDomainThread
        {
            const int RETRY_SECONDS = 30;
            private JALSAVEL parent;
            public volatile bool isRunning = true;

            public GetNetBIOSDomainThread(JALSAVEL parent)
            {
                this.parent = parent;
            }

            public void beginThread()
            {
                CultureInfo enUsCulture = new CultureInfo("en-US");
                while (isRunning)
                {
                    // sleep in short steps so that MyStop ends the thread quickly
                    for (int i = 0; i < RETRY_SECONDS * 4 && isRunning; i++)
                    {
                        Thread.Sleep(250);
                    }
                    if (!isRunning)
                    {
                        break;
                    }

                    parent.thisComputersDomain = parent.getComputerDomain().ToUpper(enUsCulture);
                    if (parent.thisComputersDomain.Length > 0)
                    {
                        log("{0}Got the domain name {1}, start main work", "[SSOAgent Initialize Or Uninitialize] ", parent.thisComputersDomain);
                        critical_log("{0}Got the domain name {1}, start main work", "[SSOAgent Initialize Or Uninitialize] ", parent.thisComputersDomain);
                        isRunning = false;
                        parent.StartMainWork();
                    }
                    else
                    {
                        log("{0}Failed to get the domain name, will try again in {1} seconds", "[SSOAgent Initialize Or Uninitialize] ", RETRY_SECONDS);
                    }
                }
            }
        }
    }
}
