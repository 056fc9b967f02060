using IXVEVO.SupportAssistant.Engine.Contact;

namespace ContactTechnicalSupport.Model
{
    /// <summary>An error to show on the Exception page, and the page that follows it.</summary>
    public class ExceptionInfo
    {
        public ExceptionInfo(ErrorInfo errorInfo, ContactPageID nextPage)
        {
            ErrorInfo = errorInfo;
            NextPage = nextPage;
        }

        public ErrorInfo ErrorInfo { get; private set; }

        public ContactPageID NextPage { get; private set; }
    }
}
