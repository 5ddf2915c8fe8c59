using System.Threading;

namespace BLL
{
    /// <summary>
    /// A named event that ADInfoManager sets after each write of the settings file.
    /// </summary>
    public class NamedEvent
    {
        private EventWaitHandle m_oEvent;

        public NamedEvent(string szName)
        {
            m_oEvent = new EventWaitHandle(false, EventResetMode.AutoReset, szName);
        }

        public void Set()
        {
            m_oEvent.Set();
        }
    }
}
