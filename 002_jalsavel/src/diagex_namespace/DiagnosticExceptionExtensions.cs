/*
 * Lets any exception call getDetailedStackTrace as an instance method, delegating to
 * DiagnosticException.
 */
using System;

namespace diagex_namespace
{
    public static class DiagnosticExceptionExtensions
    {
        public static string getDetailedStackTrace(this Exception ex)
        {
            return DiagnosticException.getDetailedStackTrace(ex);
        }
    }
}
