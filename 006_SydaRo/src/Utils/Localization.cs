/*
 * Applies translated strings from an XML translation document to WPF windows and their child
 * controls, and answers single-string lookups for the rest of the program.
 * UpdateLocalizationSource loads the document on first use through Initialize, then picks the
 * locale node with SetLangNodeForTrans. LocalizeUI calls it and walks named controls with
 * LocalizeUIElement, which builds styled inline runs through GetPhoneText for a few keys. The
 * static fields hold the loaded document, the chosen locale node and code, and the data provider,
 * so LangNode is usable only after UpdateLocalizationSource has succeeded. Disclaimer and product
 * fields go into the shared AdditionalInfoData view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Xml;
using IXVEVO.SupportFramework.Common.Utilities;
using SydaRo.Models;
using static SydaRo.Models.warrantyInfo;
using SydaRo.Resources.UserControls;
using SydaRo.ViewModel;
using SydaRo.Views;

namespace SydaRo.Utils
{
    public class Localization
    {
        /// <summary>
        /// Starts as an empty document whose DocumentElement is null. UpdateLocalizationSource and
        /// GetLocalizedEntry treat that null as not yet loaded and call Initialize, which replaces
        /// this instance with the provider's document.
        /// </summary>
        private static XmlDocument LocalizationXmlDoc = new XmlDocument();
        /// <summary>
        /// Locale element name used as the first XPath step in lookups. It is recomputed from
        /// SystemInfo on each initialization and locale selection, and SetLangNodeForTrans may
        /// overwrite it with the en-US fallback.
        /// </summary>
        public static string LangCountryForTranslationXml = null;
        /// <summary>
        /// Locale node whose children LocalizeUIElement iterates and LocalizeDisclaimer queries. It
        /// stays null until SetLangNodeForTrans runs.
        /// </summary>
        private static XmlNode LangNode;
        /// <summary>
        /// Kept across calls, so a provider found or built once is reused. SetLangNodeForTrans also
        /// moves its XPath to the chosen locale.
        /// </summary>
        private static XmlDataProvider LocXMLDataProvider;
        private static AdditionalInfoVM _additionalInfo;

        /// <summary>
        /// Loads the translation document, preferring an application resource keyed App_Trans and
        /// otherwise building a provider over the embedded translation file. Returns false when
        /// there is no WPF application or the provider yields no document, and true once
        /// LocalizationXmlDoc holds a document.
        /// </summary>
        private static bool Initialize()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("loading localizations from xml", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
            }

            // for unit test case, this would run non-wpf environment
            if (Application.Current == null)
            {
                // Without a running Application no resources can be searched, so callers get false
                // and fall back to empty strings or skip localization.
                return false;
            }

            //Now we have the country and language codes, form locale string
            LangCountryForTranslationXml = LangCountry.getLangCountryCodeForTranslationXML(SystemInfo.CountryCode, SystemInfo.LanguageCode);
            //Create XML External Data Provider
            if (LocXMLDataProvider == null)
            {
                // TryFindResource returns null instead of throwing when the key is absent, which
                // lets the next block supply a provider of its own.
                LocXMLDataProvider = (XmlDataProvider)Application.Current.TryFindResource("App_Trans");


            }
            if (LocXMLDataProvider == null)
            {
                Uri rscAppTranslations = new Uri("pack://application:,,,/SydaRo;component/Resources/Strings/HPWarrantyCheck_Trans.xml");
                LocXMLDataProvider = new XmlDataProvider();
                // Asks the provider to load on the calling thread rather than in the background,
                // because Document is read a few lines below.
                LocXMLDataProvider.IsAsynchronous = false;
                LocXMLDataProvider.Source = rscAppTranslations;
            }


            if (LocXMLDataProvider != null)
            {
                // Replaces the initial empty document. If the provider has produced no document
                // this becomes null, and the check below reports failure.
                LocalizationXmlDoc = LocXMLDataProvider.Document;
            }
            //Get the App translations
            if (LocalizationXmlDoc == null)
            {
                // The error is only reported when debug logging is on; the method returns false
                // either way.
                if (LocXMLDataProvider.Error != null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Error in translation xml: " + LocXMLDataProvider.Error.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Chooses the translation node for the current country and language under the document
        /// root. It also points the data provider's XPath at the same locale, so XAML bindings and
        /// code lookups read matching strings. Returns false only when neither the computed locale
        /// nor en-US exists.
        /// </summary>
        private static bool SetLangNodeForTrans()
        {
            // Recomputed on every call, so a country or language change in SystemInfo takes effect
            // the next time UpdateLocalizationSource runs.
            LangCountryForTranslationXml = LangCountry.getLangCountryCodeForTranslationXML(SystemInfo.CountryCode, SystemInfo.LanguageCode);
            //Get the node for the current language
            LangNode = LocalizationXmlDoc.DocumentElement.SelectSingleNode(LangCountryForTranslationXml);

            if (LangNode == null)
            {
                // An unknown locale falls back to en-US, and the shared code is overwritten too so
                // GetLocalizedEntry and the provider's XPath read the same node. False only if en-US
                // is missing as well.
                LangCountryForTranslationXml = "en-US";
                LangNode = LocalizationXmlDoc.DocumentElement.SelectSingleNode(LangCountryForTranslationXml);
            }
            // Set even when both lookups failed. Example: with locale code fr-FR the XPath becomes
            // the root element name followed by /fr-FR.
            LocXMLDataProvider.XPath = "HPWarrantyCheck_Trans/" + LangCountryForTranslationXml;
            return LangNode != null;
        }

        /// <summary>
        /// Sets text on controls inside uiElementObj by matching the name of each child element of
        /// LangNode to a control found with FindName, so a translation key named after a control is
        /// enough to localize it. Buttons get Content, TextBlocks and Runs get Text, and four keys
        /// get inline runs from GetPhoneText instead. Requires LangNode to be set. Any exception,
        /// including one from a null LangNode, is logged and ends the loop, leaving later keys
        /// unapplied.
        /// </summary>
        public static void LocalizeUIElement(FrameworkElement uiElementObj, string countryCodeForPhone = null, GenericProductBase forProduct = null)
        {
            try
            {
                foreach (XmlNode child in LangNode.ChildNodes)
                {
                    string childName = child.Name;

                    object uiElement = null;
                    // A key ending in 72 fills the control named without its last two characters;
                    // for example, txtFoo72 fills txtFoo.
                    if (childName.EndsWith("72"))
                    {
                        uiElement = uiElementObj.FindName(childName.Substring(0, child.Name.Length - 2));
                    }
                    else if (countryCodeForPhone != null && childName.EndsWith(countryCodeForPhone))
                    {
                        // Exactly three characters are cut, whatever the suffix length. With
                        // countryCodeForPhone _US, txtNote_US fills the control txtNote, and the
                        // font switch below also uses that trimmed name. If both txtNote and
                        // txtNote_US exist, whichever comes later in the XML is applied last.
                        childName = child.Name.Substring(0, child.Name.Length - 3); //remove suffix "_US"
                        uiElement = uiElementObj.FindName(childName);
                    }
                    else
                    {
                        uiElement = uiElementObj.FindName(childName);
                    }

                    // Keys with no control of the same name are skipped silently.
                    if (uiElement != null)
                    {
                        // A Button only receives Content. The font and link handling in the else
                        // branch applies to the other control types.
                        if (uiElement is Button)
                        {
                            ((Button)uiElement).Content = child.InnerText;
                        }
                        else
                        {
                            if (uiElement is TextBlock)
                            {
                                ((TextBlock)uiElement).Text = child.InnerText;
                            }
                            else if (uiElement is Run)
                            {
                                ((Run)uiElement).Text = child.InnerText;
                            }

                            // These four names are rendered as composed inline text instead of a
                            // plain string. Any other name leaves this empty and takes the
                            // plain-text path.
                            string fontResourceIfAny = string.Empty;
                            switch (childName)
                            {
                                case "txtPhoneOfferDiscountExpiryText":
                                case "txtDiscountDisclaimerPC":
                                    fontResourceIfAny = "CompactFontRun";
                                    break;
                                case "txtEOSHeader":
                                case "txtEOSHeaderPrinter":
                                    fontResourceIfAny = "StatusFontRun";
                                    break;
                            }

                            if (fontResourceIfAny == string.Empty)
                            {
                                if (uiElement is TextBlock && (uiElementObj is AlwaysUseHelp || uiElementObj is DontSendHelp))
                                {
                                    if (((TextBlock)uiElement).Name == "txtAlwaysUse" || ((TextBlock)uiElement).Name == "txtDontSendData")
                                    {
                                        // put double quotes around always use, dont send data words in popups
                                        ((TextBlock)uiElement).Text = "\"" + ((TextBlock)uiElement).Text + "\"";
                                    }
                                }

                                // Splits the opt-out text around the fixed phrase held in hpsa, so
                                // that phrase becomes a clickable run wired to the popup's
                                // settings handler.
                                if (uiElement is TextBlock && (uiElementObj is AdditionalInfoPopup || uiElementObj is DontSendHelp) && ((TextBlock)uiElement).Name == "txtHPSAOptout")
                                {
                                    // in opt out info, bottom this is the HPSA link. handle it here
                                    string hpsa = "IXVEVO Support Assistant";
                                    int iHPSAIndex = child.InnerText.IndexOf(hpsa);
                                    // The phrase must appear after the first character. If it is
                                    // absent or at the very start, the plain text already set
                                    // above stays. Example: "Open " followed by the phrase and "
                                    // to change" gives index 5 and three inlines: "Open ", the
                                    // link run and " to change".
                                    if (iHPSAIndex > 0)
                                    {
                                        TextBlock currOptOutInfo = (TextBlock)uiElement;
                                        currOptOutInfo.Inlines.Clear();
                                        currOptOutInfo.Inlines.Add(child.InnerText.Substring(0, iHPSAIndex));
                                        Run crLink = new Run(hpsa);
                                        // FindResource throws when the style is missing, and the
                                        // outer catch turns that into a log entry.
                                        crLink.Style = (Style)uiElementObj.FindResource("CompactFontLinkRun");
                                        if (uiElementObj is AdditionalInfoPopup)
                                        {
                                            AdditionalInfoPopup currPopup = (AdditionalInfoPopup)uiElementObj;
                                            crLink.MouseLeftButtonUp += currPopup.On_HPSASettingsClick;
                                        }
                                        if (uiElementObj is DontSendHelp)
                                        {
                                            DontSendHelp currPopup = (DontSendHelp)uiElementObj;
                                            crLink.MouseLeftButtonUp += currPopup.On_HPSASettingsClick;
                                        }
                                        currOptOutInfo.Inlines.Add(crLink);
                                        currOptOutInfo.Inlines.Add(child.InnerText.Substring(iHPSAIndex + hpsa.Length));
                                    }
                                }
                            }
                            else
                            {
                                // The cast expects these four controls to be TextControl
                                // instances. Any other type throws InvalidCastException, which the
                                // catch below logs.
                                TextControl currentTextBlock = (TextControl)uiElement;
                                // clear the placeholders
                                currentTextBlock.Inlines.Clear();

                                // get the inline text
                                currentTextBlock.InlineList = GetPhoneText(uiElementObj, child.Name, fontResourceIfAny, countryCodeForPhone, forProduct);
                            }


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in LocalizeUIElement: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// This will construct a phone text with appropriate strings (xml document keys) and on the fly values
        /// </summary>
        /// <param name="container">where fontResource could be found</param>
        /// <param name="phoneTextKey">the splitted "%" phone text xml child name</param>
        /// <param name="fontResource">font to be applied on the on-the-fly values</param>
        /// <param name="countryCodeForPhone">differs from SystemInfo.CountryCode for special cases like Canada-French</param>
        /// <param name="forProduct">date values for phone should be pulled from associated product</param>
        /// <returns></returns>
        public static List<Inline> GetPhoneText(FrameworkElement container, string phoneTextKey, string fontResource, string countryCodeForPhone, GenericProductBase forProduct)
        {
            // Builds one Run per %-separated segment of the translation under phoneTextKey. Plain
            // segments stay literal text, while segments beginning with txt are replaced by
            // another translation or a product date and emphasized. Every run takes the style
            // named by fontResource from the status window, so that window must exist. A missing
            // entry yields a single empty run, because splitting an empty string gives one
            // element.
            List<Inline> phoneInlines = new List<Inline>();

            // first get the entire phone text
            string entirePhoneText = GetLocalizedEntry(phoneTextKey);
            // GetLocalizedEntry returns string.Empty for a missing key, so this retries with the
            // country suffix appended; for example, txtOffer with _US becomes txtOffer_US.
            if (entirePhoneText == string.Empty && countryCodeForPhone != null)
            {
                // some languages may choose to refer country code specific entries
                entirePhoneText = GetLocalizedEntry(phoneTextKey + countryCodeForPhone);
            }
            Window statusWindow = Common.AppInstance.StatusWindow;

            // now split the text with rules
            var splittedPhoneText = entirePhoneText.Split('%');
            // A single % gives two parts, and such text is kept whole with its percent sign; for
            // example, "20% off" stays one run.
            if (splittedPhoneText.Length == 2) //a text like skip1%next% is splitted into 3
            {
                splittedPhoneText = new string[] { entirePhoneText };
            }

            foreach (string phoneTextValue in splittedPhoneText)
            {
                Run fontedTextRun = new Run(phoneTextValue);
                // The style is looked up on the status window, not on container. TryFindResource
                // gives null for a missing key, which leaves the run with its default style.
                fontedTextRun.Style = (Style)statusWindow.TryFindResource(fontResource);
                if (phoneTextValue.StartsWith("txt"))
                {
                    // txtEOSDate is not translated but filled with the product's end date in short
                    // date format, so forProduct must be non-null here.
                    if (phoneTextValue == "txtEOSDate")
                    {
                        fontedTextRun.Text = forProduct.EOSDate.ToShortDateString();
                    }
                    else
                    {
                        // possible Xml child will be appended with Countrycode so try that first
                        fontedTextRun.Text = GetLocalizedEntry(phoneTextValue + countryCodeForPhone);
                        if (fontedTextRun.Text == string.Empty)
                        {
                            fontedTextRun.Text = GetLocalizedEntry(phoneTextValue);
                        }
                    }

                    // The listed keys get orange and bold, and every other txt key falls to
                    // default and is only bolded. Segments not starting with txt never reach this
                    // switch and keep just the style.
                    switch (phoneTextValue)
                    {
                        case "txtPhoneOfferDiscountExpiry":
                            //in case of expiry date, show the date instead of preset "see Details"
                            if (forProduct.DiscountExpiryDate.Year != 1)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("GetPhoneText: " + forProduct.DiscountExpiryDate.ToString("MMM dd, yyyy"));
                                }
                                fontedTextRun.Text = forProduct.DiscountExpiryDate.ToString("MMM dd, yyyy");
                            }
                            break;
                        case "txtRebate_PC_Iw":
                        case "txtRebate_PRN_PW_US":
                        case "txtPromotionPC_Iw":
                        case "txtUSPromotionPrinter_Ow":
                        case "txtRebate_PRN_US_Comm_Iw":
                        case "txtRebate_PRN_US_Comm_Pw":
                        case "txtEOSDate":
                            fontedTextRun.Foreground = Common.GetPPSOrange();
                            fontedTextRun.FontWeight = FontWeights.Bold;
                            break;
                        case "txtUSPromotionPC":
                        case "txtEMEAPromotionPC":
                        case "txtSpecialLoyaltyDiscount":
                        case "txtSpecialLoyaltyDiscount_FR":
                        case "txtSpecialLoyaltyDiscount_DE":
                        case "txtSpecialLoyaltyDiscount_CH":
                            // percentage text should stand out as well
                            fontedTextRun.Foreground = Common.GetPPSOrange();
                            fontedTextRun.FontWeight = FontWeights.Bold;
                            break;
                        default:
                            fontedTextRun.FontWeight = FontWeights.Bold;
                            break;
                    }
                }

                phoneInlines.Add(fontedTextRun);
            }

            return phoneInlines;
        }

        /// <summary>
        /// Only ReminderStatus has a country label to refresh. Other windows and null are ignored.
        /// </summary>
        public static void UpdateCountryNameInUI(Window currentWindow)
        {
            if (currentWindow == null)
            {
                return;
            }
            // get milu name which has been translated
            if (currentWindow is ReminderStatus)
            {
                ((ReminderStatus)currentWindow).additionalInfoPopup.txtCountryCode.Text = LangCountry.GetLocalizedCountryName(SystemInfo.CountryCode, SystemInfo.LanguageCode);
            }

        }

        /// <summary>
        /// Loads the document if DocumentElement is still null, then reselects the locale node on
        /// every call. False means either loading failed or no locale node, en-US included, was
        /// found.
        /// </summary>
        public static bool UpdateLocalizationSource()
        {
            if (LocalizationXmlDoc.DocumentElement == null)
            {
                if (!Initialize())
                {
                    return false;
                }
            }

            return SetLangNodeForTrans();
        }

        /// <summary>
        /// Runs a full localization pass for a window. It refreshes the translation source, applies
        /// strings to the window's own named controls, localizes the child controls and popups
        /// known for ReminderStatus or Optin, and finally updates the country name. Nothing changes
        /// when the source cannot be updated, and exceptions are only logged.
        /// </summary>
        public static void LocalizeUI(Window currentWindow)
        {
            if (currentWindow == null)
            {
                return;
            }

            try
            {
                if (UpdateLocalizationSource())
                {
                    // Example: country code us becomes _US, the suffix LocalizeUIElement and
                    // GetPhoneText match against translation keys.
                    string countryCodeForPhone = "_" + SystemInfo.CountryCode.ToUpper();

                    //Set values of all the controls to the values in the node pointed to by LangNode
                    LocalizeUIElement(currentWindow, countryCodeForPhone);

                    // localize specific windows beyond localizeUIElement
                    if (currentWindow is ReminderStatus)
                    {
                        ReminderStatus statusWindow = (ReminderStatus)currentWindow;
                        // RefreshUI runs before the child controls are localized, so the strings
                        // applied by the calls below are written after it.
                        statusWindow.RefreshUI(Common.AppInstance.CurrentProduct);
                        LocalizeUIElement(statusWindow.WarrantyWindowInstance, countryCodeForPhone);
                        // Controls given CurrentProduct let GetPhoneText fill txtEOSDate and
                        // discount expiry segments from it.
                        LocalizeUIElement(statusWindow.productWarranty, countryCodeForPhone, Common.AppInstance.CurrentProduct);
                        LocalizeUIElement(statusWindow.productImageUC);
                        LocalizeUIElement(statusWindow.additionalInfoPopup);
                        LocalizeUIElement(statusWindow.feedbackPopup);
                        LocalizeUIElement(statusWindow.offerDetailsPopup, countryCodeForPhone, Common.AppInstance.CurrentProduct);
                        LocalizeUIElement(statusWindow.productOffer, countryCodeForPhone, Common.AppInstance.CurrentProduct);
                        LocalizeDisclaimer(Common.AppInstance.CurrentProduct);
                        // Goes through GetLocalizedEntry, which returns empty on a missing key,
                        // whereas the Optin branch reads LangNode directly.
                        statusWindow.Title = GetLocalizedEntry("txtEOLTitle");
                        statusWindow.WarrantyWindowInstance.Text = statusWindow.Title;
                        ProcessAdditionalInfo(statusWindow.txtAdditionalInfo, statusWindow.additionalInfoPopup);
                    }
                    else if (currentWindow is Optin)
                    {
                        Optin optinWindow = (Optin)currentWindow;
                        LocalizeUIElement(optinWindow.WarrantyWindowInstance);
                        LocalizeUIElement(optinWindow.productInfo);
                        LocalizeUIElement(optinWindow.alwaysUseInfoPopup);
                        LocalizeUIElement(optinWindow.dontSendInfoPopup);
                        // The colon is appended after productInfo has been localized above, so it
                        // follows the translated label.
                        optinWindow.productInfo.txtCurrentLocation.Text = optinWindow.productInfo.txtCurrentLocation.Text + ":";
                        // SelectSingleNode returns null for a missing key and InnerText then
                        // throws. The outer catch logs it, and the remaining Optin steps and
                        // UpdateCountryNameInUI are skipped.
                        optinWindow.Title = LangNode.SelectSingleNode("txtEOLTitle").InnerText;
                        optinWindow.txtHeaderPrompt.Text = LangNode.SelectSingleNode("txtOptinTitle").InnerText;
                        optinWindow.WarrantyWindowInstance.Text = optinWindow.Title;

                        // StartsWith accepts any region name beginning with EMEA, while
                        // ProcessAdditionalInfo tests for exactly EMEA.
                        if (SystemInfo.Region.StartsWith("EMEA"))
                        {
                            optinWindow.txtPDRN.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            optinWindow.txtPDRN.Visibility = Visibility.Collapsed;
                        }
                    }

                    UpdateCountryNameInUI(currentWindow);

                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in localizeUI: " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Shows the region and warranty specific parts of the additional info popup
        /// </summary>
        private static void ProcessAdditionalInfo(TextBlock txtAdditionalInfo, AdditionalInfoPopup additionalInfoPopup)
        {
            // The opt-out line is shown on every call; the other parts below depend on region and
            // warranty.
            additionalInfoPopup.txtHPSAOptout.Visibility = Visibility.Visible;

            //Perform any region specific stuff
            if (SystemInfo.Region == "EMEA")
            {
                txtAdditionalInfo.Text = GetLocalizedEntry("txtAdditionalInfo_EMEA");
                additionalInfoPopup.txtAdditionalInfo.Text = txtAdditionalInfo.Text;
                additionalInfoPopup.txtLegalGuarrantyMoreInfo.Visibility = Visibility.Visible;
                additionalInfoPopup.txtLegalGuarranty.Visibility = Visibility.Visible;
            }
            else
            {
                additionalInfoPopup.txtLegalGuarrantyMoreInfo.Visibility = Visibility.Collapsed;
                additionalInfoPopup.txtLegalGuarranty.Visibility = Visibility.Collapsed;
            }

            // Warranty is checked for null before IsJapanCommercialPC is called on it.
            if (Common.AppInstance.CurrentProduct.Warranty != null &&  Common.AppInstance.CurrentProduct.Warranty.IsJapanCommercialPC())
            {
                additionalInfoPopup.txtExpiryDisclaimerHeader.Visibility = Visibility.Visible;
                additionalInfoPopup.txtExpiryDisclaimerDetails.Visibility = Visibility.Visible;
            }
            else
            {
                additionalInfoPopup.txtExpiryDisclaimerDetails.Visibility = Visibility.Collapsed;
                additionalInfoPopup.txtExpiryDisclaimerHeader.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Fills AdditionalInfoData with the disclaimer text for the current region and with the
        /// product name, number and serial shown in the additional info popup. Reads LangNode
        /// directly, so UpdateLocalizationSource must have succeeded first.
        /// </summary>
        public static void LocalizeDisclaimer(GenericProductBase product)
        {
            // Numbering starts at 2 because txtDisclaimer1 is the separate bold line.
            int i = 2;
            XmlNode node = null;
            string completeDisclaimer = string.Empty;

            //Perform any region specific stuff
            if (SystemInfo.Region.StartsWith("EMEA"))
            {
                //Build the localized EMEA specific disclaimer text
                node = LangNode.SelectSingleNode("txtDisclaimer1_EMEA");
                if (node != null)
                {
                    completeDisclaimer = node.InnerText;
                }
                // This branch does not assign TxtDisclaimer, so it keeps whatever an earlier call
                // set. A missing EMEA key gives an empty bold line.
                AdditionalInfoData.TxtDisclaimerBold = completeDisclaimer;
            }
            else
            {
                //Set the first line of disclaimer - the bold one
                AdditionalInfoData.TxtDisclaimerBold = LangNode.SelectSingleNode("txtDisclaimer1").InnerText;

                //Build the localized disclaimer text
                do
                {
                    //Get each segment of disclaimer in a loop till you do not get the corresponding data in case
                    string txtDisclaimer = "txtDisclaimer" + i.ToString();

                    // The loop stops at the first missing number. With txtDisclaimer2 and
                    // txtDisclaimer3 present and txtDisclaimer4 absent, the result is the two
                    // texts joined by one space, and a txtDisclaimer5 would be ignored.
                    node = LangNode.SelectSingleNode(txtDisclaimer);
                    if (node != null)
                    {
                        if (completeDisclaimer != String.Empty)
                        {
                            completeDisclaimer += " ";
                        }
                        completeDisclaimer += node.InnerText;
                    }
                    i++;
                } while (node != null);

                AdditionalInfoData.TxtDisclaimer = completeDisclaimer;
            }

            // update product name first. sometimes product name can be empty (op2), product number is most common
            // in such cases show product number
            if (product.ProductName.Length > 3) // filter out empty or PH strings
            {
                // Only names longer than three characters replace the stored name; shorter ones
                // leave the previous ProductName in place.
                AdditionalInfoData.ProductName = product.ProductName;
            }

            if (product.ProductNumber == string.Empty) // pcs (belts): product # null, but name can have 630-xt
            {
                // With an empty product number, the caption switches to the name caption and the
                // product name fills the number field.
                AdditionalInfoData.ProductNumberCaption = GetLocalizedEntry("txtProductNameCaption");
                AdditionalInfoData.ProductNumber = product.ProductName;
            }
            else
            {
                AdditionalInfoData.ProductNumberCaption = GetLocalizedEntry("txtProductNumberCaption");
                AdditionalInfoData.ProductNumber = product.ProductNumber;
            }

            AdditionalInfoData.SerialNumber = product.SerialNumberForWarranty;
        }

        /// <summary>
        /// Returns the InnerText of localeCode/id under the document root, first trying id with an
        /// underscore and countryCode appended when countryCode is given. Example: id txtTitle,
        /// locale fr-CA and country CA try fr-CA/txtTitle_CA, then fr-CA/txtTitle. A miss or an
        /// exception yields string.Empty, which callers test to choose fallbacks.
        /// </summary>
        public static string GetLocalizedEntry(string id, string localeCode = "", string countryCode = "")
        {
            try
            {
                if (LocalizationXmlDoc.DocumentElement == null)
                {
                    // Will handle the case of localizations not initialized
                    if (!Initialize())
                    {
                        return string.Empty;
                    }
                }

                if (string.IsNullOrEmpty(localeCode))
                {
                    // Before SetLangNodeForTrans has run, this holds the computed code without the
                    // en-US fallback.
                    localeCode = LangCountryForTranslationXml;
                }

                XmlNode resultNode = LocalizationXmlDoc.DocumentElement.SelectSingleNode((localeCode + "/" + id + (countryCode == string.Empty ? string.Empty : "_" + countryCode)));
                if (resultNode == null)
                {
                    resultNode = LocalizationXmlDoc.DocumentElement.SelectSingleNode((localeCode + "/" + id));
                }

                return resultNode == null ? string.Empty : resultNode.InnerText;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in getLocalizedEntry for localeCode=" + localeCode + ", id=" + id + ": " + ex.Message);
                }

                return string.Empty;
            }

        }

        /// <summary>
        /// Maps a reminder choice to its translation key. RemindMeCloserToED and RemindMe90BeforeED
        /// share one key, and any value not listed returns string.Empty.
        /// </summary>
        public static string GetTranslationKeyForUserChoice(UserOptions userChoice)
        {
            string userOptionString = string.Empty;
            switch (userChoice)
            {
                case UserOptions.RemindMeIn10:
                    userOptionString = "txtRemind10";
                    break;
                case UserOptions.RemindMeCloserToED:
                case UserOptions.RemindMe90BeforeED:
                    userOptionString = "txtRemindCloserToED";
                    break;
                case UserOptions.RemindMeAfterED:
                    userOptionString = "txtRemindAtED";
                    break;
                case UserOptions.NoThanksDontRemindMe:
                    userOptionString = "txtNoThanksNotInterested";
                    break;
                case UserOptions.RemindMeIn30:
                    userOptionString = "txtRemind30";
                    break;
                case UserOptions.INoLongerUseThisPrinter:
                    userOptionString = "txtIDontUsePrinter";
                    break;
            }
            return userOptionString;
        }

        /// <summary>
        /// Created on first access and then shared by every caller, so the disclaimer and product
        /// fields written by LocalizeDisclaimer persist between calls.
        /// </summary>
        public static AdditionalInfoVM AdditionalInfoData
        {
            get
            {
                if (_additionalInfo == null)
                {
                    _additionalInfo = new AdditionalInfoVM();
                }

                return _additionalInfo;
            }
        }
    }
}
