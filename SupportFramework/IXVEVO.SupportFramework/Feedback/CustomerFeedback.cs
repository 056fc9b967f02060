using System;
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework
{
    /// <summary>
    /// The customer feedback page, opened through the redirector (LordaRix.exe) with the context
    /// "CustomerFeedback_&lt;source&gt;", the source naming the page it was asked from. The prompt for
    /// it is offered once per context: HKCU Software\MellaDor\HPSF\CustomerFeedback "&lt;context&gt;"
    /// keeps the day it was offered.
    /// </summary>
    public class CustomerFeedback
    {
        const string PromptKey = @"Software\MellaDor\HPSF\CustomerFeedback";

        public void LaunchCustomerFeedback(int source)
        {
            SharedCommon.LaunchRedirector("CustomerFeedback_" + source);
        }

        /// <summary>True the first time it is asked for a context, false after.</summary>
        public bool ShowFeedbackPrompt(string context)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(PromptKey))
            {
                if (key.GetValue(context) != null)
                    return false;
                key.SetValue(context, DateTime.Today.ToString("yyyyMMdd"));
                return true;
            }
        }
    }
}
