using System;

namespace IXVEVO.SupportAssistant.Engine.Contact
{
    /// <summary>A contact session with a case: the option it was made for (its SessionTimeout, in hours, ends it), when it began, and the case.</summary>
    public class ActiveSession
    {
        public ContactOption ContactOptionInfo { get; set; }

        public DateTime DateSessionCreated { get; set; }

        public string CaseID { get; set; }
    }
}
