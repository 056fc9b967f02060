using System;
using IXVEVO.SupportFramework.Common.Utilities;

namespace IXVEVO.SupportFramework.HPSFReporting.AppExceptionReporting
{
    /// <summary>An exception a program reports rather than throws: ReportExceptionData writes it, with its severity and kind, to the debug log.</summary>
    public class HPSFException
    {
        public enum SeverityLevel
        {
            WARNING,
            ErrorStop
        }

        public enum ExceptionType
        {
            GENERIC_EXCEPTION,
            Errors
        }

        readonly SeverityLevel severity;
        readonly ExceptionType type;
        readonly Exception exception;

        public HPSFException(SeverityLevel severity, ExceptionType type, Exception exception)
        {
            this.severity = severity;
            this.type = type;
            this.exception = exception;
        }

        public void ReportExceptionData()
        {
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("[HPSFException] [" + severity + "] [" + type + "] " + exception);
        }
    }
}
