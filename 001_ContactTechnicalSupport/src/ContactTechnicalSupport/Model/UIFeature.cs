using System;
using System.Threading;
using IXVEVO.SupportAssistant.Engine.Contact;

namespace ContactTechnicalSupport.Model
{
    /// <summary>The flow a run of the program takes, chosen from its command line.</summary>
    public enum CTSTypes
    {
        NONE,
        LMIChat,
        LMIChatCallback,
        LMIChatReboot,
        CallMe,
        CallHP,
        Call,
        Service_Center_Locator
    }

    /// <summary>
    /// The run's flow and what it carries: the contact option type it was started for
    /// (OptionRealType, the ContactOptionType code asked of the contact service and reported) and
    /// the case number made for it.
    /// </summary>
    public static class UIFeature
    {
        public static CTSTypes CTSType { get; set; }

        public static string OptionRealType { get; set; }

        public static string CFCaseNumber { get; set; }

        /// <summary>
        /// The flow for a contact option type: the hash given after /New names it (a
        /// ContactOptionType code, e.g. "2" for chat, "26" for the service center locator), else
        /// the selected option's type does. Chat is the agent chat, Call Me the agent's call back,
        /// Call With Data the user's call with a case, Phone the plain call; other types have no
        /// flow (NONE). The notification type tells nothing more about the flow.
        /// </summary>
        public static CTSTypes GetCTSType(string type, string hash, string notificationType)
        {
            OptionRealType = Flow(hash) != CTSTypes.NONE ? hash : type;
            return Flow(OptionRealType);
        }

        static CTSTypes Flow(string optionType)
        {
            if (optionType == ContactOptionType.CHAT)
                return CTSTypes.LMIChat;
            if (optionType == ContactOptionType.CALL_ME)
                return CTSTypes.CallMe;
            if (optionType == ContactOptionType.CALL_WITH_DATA)
                return CTSTypes.CallHP;
            if (optionType == ContactOptionType.PHONE)
                return CTSTypes.Call;
            if (optionType == ContactOptionType.SERVICE_CENTER_LOCATOR)
                return CTSTypes.Service_Center_Locator;
            return CTSTypes.NONE;
        }

        /// <summary>
        /// Brings the Support Assistant back to the front when the contact window closes: sets its
        /// named event Global\HPSAActiveEvent, when it runs.
        /// </summary>
        public static void ActiveHPSA()
        {
            EventWaitHandle handle;
            if (EventWaitHandle.TryOpenExisting("Global\\HPSAActiveEvent", out handle))
            {
                using (handle)
                    handle.Set();
            }
        }
    }
}
