using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.DirectoryServices;

using System.ServiceProcess;
using Microsoft.Win32;

using System.Security.Principal;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Management;



namespace jalsavel
{
    public class MyCommand
    {
        // This is the full command
        public string originalCommand;  

        // This is the trimmed up(namely, no quotes, but every param is still there) version of the command. It's easier to access each string now
        public string[] cmdArray;

        // This string indicates that we're on an async command. Console sees it and parses the subsequent command
        public String asyncPrefix;

        //This is our private variable to hold our eventType
        private String eventType;

        // This is our public accessor
        public string EventType
        {
            get
            {
                return(eventType);
            }
        }
        /// <summary>
        /// Counts double-quote characters, so a "b" c gives 2. Each hit moves iChar past that quote
        /// so IndexOf goes on from there. The loop ends when no quote is left or the end is
        /// reached. A null str throws.
        /// </summary>
        private int countQuotes(string str)
        {
            int count = 0;
            int iChar = 0;
            while((iChar <str.Length)&&(-1<(iChar = str.IndexOf("\"",iChar))))
            { 
                count++;
                iChar++;
            }
            return(count);
        }

        /// <summary>
        /// Splits the line on spaces; text in double quotes is one token without its quotes (when
        /// the quotes pair up). A leading "async-..." token goes to asyncPrefix and not into
        /// cmdArray. originalCommand keeps the line as it came.
        /// </summary>
        public MyCommand(string line)
        {
            originalCommand = line == null ? "" : line;
            string text = originalCommand.Trim();
            List<string> tokens = new List<string>();
            if (countQuotes(text) % 2 == 0)
            {
                StringBuilder token = new StringBuilder();
                bool inQuotes = false;
                bool hasToken = false;
                foreach (char c in text)
                {
                    if (c == '"')
                    {
                        inQuotes = !inQuotes;
                        hasToken = true;
                    }
                    else if (c == ' ' && !inQuotes)
                    {
                        if (hasToken)
                        {
                            tokens.Add(token.ToString());
                        }
                        token.Length = 0;
                        hasToken = false;
                    }
                    else
                    {
                        token.Append(c);
                        hasToken = true;
                    }
                }
                if (hasToken)
                {
                    tokens.Add(token.ToString());
                }
            }
            else
            {
                tokens.AddRange(text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }

            if (tokens.Count > 0 && tokens[0].StartsWith("async-"))
            {
                asyncPrefix = tokens[0];
                tokens.RemoveAt(0);
            }
            cmdArray = tokens.ToArray();
        }

        /*
         * This is for port445/ssoagent cleint connections.
        */
        // Port 445 - start
        public bool isPort445TestedFromExternal = false;
        public bool isPort445Open                = false;
        public string providerIP                = null;
        public int providerPort                    = 0;
        public bool isFromTelnetConnection        = false;
        // Port 445 - end
        public DateTime requestTime = DateTime.Now;
        public TimeSpan requestDuration;
        /// <summary>
        /// Measured from requestTime, which is set when the object is created. The result is also
        /// kept in requestDuration.
        /// </summary>
        public System.TimeSpan setElapsedTime()
        {
            return (requestDuration = System.DateTime.Now - this.requestTime);
        }
        /// <summary>
        /// Undoes setEventType, so asyncPrefix and eventType are both null again.
        /// </summary>
        public void clearEventType()
        {
            asyncPrefix   = null;
            eventType  = null;        
        }

        public string CommandSettings = "";

        /// <summary>
        /// asyncPrefix becomes "EVENT" for every value. A value outside the enum leaves eventType
        /// as it was.
        /// </summary>
        public void setEventType(EventTypes type)
        {
            asyncPrefix = "EVENT";
            switch(type)
            {
                case EventTypes.eUser:
                    eventType = "user";
                    break;
                case EventTypes.eLogError:
                    eventType = "log error";
                    break;
                case EventTypes.eLogWarning:
                    eventType = "log warn";
                    break;
                case EventTypes.eLogInfo:
                    eventType = "log info";
                    break;
                case EventTypes.eLogDebug:
                    eventType = "log debug";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each value is mapped to its text in setEventType. A new value needs a case there, or
        /// eventType stays unchanged.
        /// </summary>
        public enum EventTypes
        {
            eUser       = 0,
            eLogError   = 1,
            eLogWarning = 2,
            eLogInfo    = 3,
            eLogDebug   = 4
        }

    }
}
