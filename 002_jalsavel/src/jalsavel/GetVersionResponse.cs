/*
 * Carries one reply to a version query, either product details or an error text, and formats it
 * for display. Every string field starts empty rather than null.
 */
using System;

namespace jalsavel
{
    public class GetVersionResponse
    {
        public bool   isResponseError = false;
        public string errorResponse   = "";
        public string IP              = "";
        public string product         = "";
        public string version         = "";
        public string build           = "";
        public string OS              = "";

        public override string ToString()
        {
            string result;
            if(!isResponseError)
                result = string.Format("IP:{0}, Product:{1}, Version:{2}, Build:{3}, hosted OS:{4}",
                    IP , product, version.Replace(", ", "."), build, OS);
            else
                result = string.Format("IP:{0}, details:{1}",
                    IP, errorResponse);
            return result;
        }
    }
}
