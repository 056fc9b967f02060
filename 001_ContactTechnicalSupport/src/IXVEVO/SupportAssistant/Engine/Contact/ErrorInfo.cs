/*
 * Carries the outcome of a query as an error code string, a message and a ShowInProduction flag.
 */
namespace IXVEVO.SupportAssistant.Engine.Contact
{
    public class ErrorInfo
    {
        public string Message
        {
            get;
            set;
        }

        public string ErrorCode
        {
            get;
            set;
        }

        public bool ShowInProduction
        {
            get;
            set;
        }

        public ErrorInfo(string message, string errorCode, bool showInProduction)
        {
            Message = message;
            ErrorCode = errorCode;
            ShowInProduction = showInProduction;
        }

        /// <summary>
        /// Leaves Message and ErrorCode null and ShowInProduction false until they are set one by
        /// one, as GetContactOptionInfo does.
        /// </summary>
        public ErrorInfo()
        {
        }
    }
}
