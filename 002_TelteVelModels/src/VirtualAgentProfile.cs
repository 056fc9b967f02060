using IXVEVO.SupportFramework.Common.SystemInformation;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Controls;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;

namespace TelteVel.Models
{
	class VirtualAgentProfile
	{
		public Boolean IsVirtualAgentSupported { get; private set; }

		public VirtualAgentProfile(string UILanguage)
		{
			// en-AU does not contain all the localization resources, and there may be other languages that substantially
			// reuse the same resources as en-US. If the language begins with /en/ but doesn't match en-US,
			// default to en-US instead.
			if (!UILanguage.Equals("en-US") && UILanguage.StartsWith("en"))
			{
				UILanguage = "en-US";
			}
			XDocument localization = XDocument.Load(GetLocalizationFile(UILanguage));
			// Element("LOCALIZATION") is dereferenced directly, so a file without that root
			// element throws here, and so does a missing or empty file path.
			XElement vaElement = localization.Element("LOCALIZATION").Element("VA_Troubleshoot_title");
			// The assistant counts as supported only when its title resource exists and holds more
			// than whitespace; otherwise callers fall back to the help article.
			bool vaTranslationResourceValid = vaElement != null && !string.IsNullOrEmpty(vaElement.Value.Trim());
			IsVirtualAgentSupported = vaTranslationResourceValid;
		}

		public void LaunchVirtualAgent(EventHandler onAfterVirtualAgentLoadedCallback)
		{
			// Launch point 55 selects a separate assistant context; any other value, including
			// null, gets the default one.
			string VAContext = CommandLineParser.LaunchPoint == "55" ? "AudioCheckToVA2" : "AudioCheckToVA";
			string osSpecificLearnMoreContext = GetContextBasedOnWindowsVersion();

			CommonUtils.LoadWebPages((IsVirtualAgentSupported ? VAContext : osSpecificLearnMoreContext) + " /StateData");

			if (!IsVirtualAgentSupported)
			{
				// The callback fires only on the article path, after a fixed five seconds on a
				// pool thread, so the handler must marshal to the UI thread itself.
				Task.Run(() =>
				{
					// Call the callback method after 5 second
					System.Threading.Thread.Sleep(5000);
					if (onAfterVirtualAgentLoadedCallback != null)
						onAfterVirtualAgentLoadedCallback(null, null);
				});
			}
		}

		private string GetContextBasedOnWindowsVersion()
		{
			string osVersion = OSInformation.OSVersion;
			string context = "LearnNoSoundW10";

			// Checked in this order and by substring, so any version string containing "8" wins
			// over one containing "7", and everything else falls to the Windows 10 article.
			if (osVersion.Contains("8"))
				context = "LearnNoSoundW8";
			else if (osVersion.Contains("7"))
				context = "LearnNoSoundW7";

			return context;
		}


		public void SetVirtualAgentHyperLink(TextBlockCommon virtualAgentTextBlock, string translationKey)
        {
            string trans = CommonUtils.GetTranslationFor(translationKey);
            // Default to not having a resource but the website available.
            string virtualAgentKey = CommonUtils.IsVirtulAgentSupported() ? "AC_Virtual_Agent_Hyperlink" : "AC_Troubleshoot_Article_Hyperlink";
            //NOTE:this placeholder is hardcoded in our localization xml files -- be any changes will change localization of this value placement
            string Placeholder = "%HP_VA_PLACEHOLDER%";

            // Insert the Virtual Assistant link in the text at the placeholder.
            try
            {
                // Assumes the text block's inlines are a first Run, another inline, a container
                // holding a bordered LinkButton, and a last Run; any other layout throws and takes
                // the plain-text fallback below.
                Run run = virtualAgentTextBlock.Inlines.FirstInline as Run;
                Border parent = ((InlineUIContainer)run.NextInline.NextInline).Child as Border;
                LinkButton button = parent.Child as LinkButton;
                button.Content = CommonUtils.GetTranslationFor(virtualAgentKey);
                button.Foreground = parent.BorderBrush;
                Run run2 = virtualAgentTextBlock.Inlines.LastInline as Run;
                // Placeholder at the start means no leading text, so the whole remainder goes
                // after the link.
                if (trans.IndexOf(Placeholder) == 0)
                {
                    run2.Text = trans.Replace(Placeholder, "");
                }
                else
                {
                    string[] split = { Placeholder };
                    // Only the first two pieces are used; if the placeholder is absent, parts[1]
                    // throws and the catch puts the whole translation in the first run.
                    string[] parts = trans.Split(split, StringSplitOptions.None);

                    run.Text = parts[0];
                    if (!string.IsNullOrEmpty(parts[1]))
                    {
                        run2.Text = parts[1];
                    }

                }

                // We've already set up the VA Textblock vs. the URL Textblock to be visible.
                //  Nothing else to do here.
                parent.Visibility = Visibility.Visible;
            }
            catch (Exception e)
            {
                ((virtualAgentTextBlock.Inlines.FirstInline as Run)).Text = trans.Replace(Placeholder, CommonUtils.GetTranslationFor(virtualAgentKey));

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in SetVirtualAgentHyperLink => " + e.Message);
                }
            }

        }

		private string GetLocalizationFile(string UILanguage)
		{
			// Returns the empty string when the install path is not registered, which makes the
			// XDocument.Load in the constructor throw.
			string localizationFile = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\" + CommonUtils.WOW6432Node + "MellaDor\\HPActiveSupport", "Path", "");
            if (!string.IsNullOrEmpty(localizationFile))
            {
                // The registered path must end with a backslash, since the relative part is
                // appended directly.
                localizationFile += @"Resources\Translations\" + UILanguage + @"\localize_" + UILanguage + ".xml";
            }
            return localizationFile;
        }
    }
}
