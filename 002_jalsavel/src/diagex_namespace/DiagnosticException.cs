using System;
using System.Diagnostics;

namespace diagex_namespace
{
    public class DiagnosticException
    {
        public static string getDetailedStackTrace(Exception ex) {
            
            string str = "";
            int errNo = 0;
            try{
                StackTrace st = new StackTrace(ex, true);
                StackFrame[] frames = st.GetFrames();
                foreach (StackFrame stf in frames)
                {
                    string tmp = String.Format("{0}:{1}({2},{3}). Message:{4}",
                        stf.GetFileName(), 
                        stf.GetMethod().Name,
                        stf.GetFileLineNumber(),
                        stf.GetFileColumnNumber(),
                        ex.Message);
                    str += tmp + "\r\n";
                }
            }
            catch(Exception ex2) {
                str = String.Format("Exception occurred in DiagnosticException. Message:{0}.",
                    ex2.Message, errNo);
            }

            return str;
        }
    }
}
