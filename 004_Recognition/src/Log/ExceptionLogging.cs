/*
 * Writes an exception and every nested exception to the fatal log under General, one entry per
 * level. Inner exceptions recurse until null, and a WCF fault's server-side detail chain is walked
 * by the private overload.
 */
using System;
using System.ServiceModel;
using FSLogging;

namespace Recognition.Log
{
    public static class ExceptionLogging
    {

        public static void Log(string label, Exception ex)
        {
            if (ex != null)
            {
                Logging.FSLogFatal(LogSpeechControl.General, label, ex.Message, ex.StackTrace);

                Log("InnerException", ex.InnerException);
                if (ex is FaultException<ExceptionDetail> fault)
                {
                    Log("ExceptionDetail", fault.Detail);
                }
            }
        }
        private static void Log(string label, ExceptionDetail detail)
        {
            if (detail != null)
            {
                Logging.FSLogFatal(LogSpeechControl.General, label, detail.Message, detail.StackTrace);

                // ExceptionDetail.InnerException is itself an ExceptionDetail, so this recurses
                // into the same overload.
                Log("ExceptionDetail", detail.InnerException);
            }
        }
    }
}
