/*
 * Formats an exception's stack trace into text, one line per frame, for logging. Each line holds
 * the frame's file, method, line and column plus the exception message. If formatting itself
 * throws, the result is a single line reporting that failure.
 */
using System;
using System.Diagnostics;

namespace diagex_namespace
{
    public class DiagnosticException
    {
        public static string getDetailedStackTrace(Exception ex) {
            
            string trace = "";
            try{
                // Passing true asks for file and line info; without debug symbols the file name is
                // null and line and column are 0, so those fields print empty or 0.
                StackTrace stackTrace = new StackTrace(ex, true);
                StackFrame[] frames = stackTrace.GetFrames();
                foreach (StackFrame frame in frames)
                {
                    string frameLine = String.Format("{0}:{1}({2},{3}). Message:{4}",
                        frame.GetFileName(), 
                        frame.GetMethod().Name,
                        frame.GetFileLineNumber(),
                        frame.GetFileColumnNumber(),
                        ex.Message);
                    // Each line ends in CRLF, so the result also ends in CRLF.
                    trace += frameLine + "\r\n";
                }
            }
            catch(Exception ex2) {
                trace = String.Format("Exception occurred in DiagnosticException. Message:{0}.",
                    ex2.Message);
            }

            return trace;
        }
    }
}
