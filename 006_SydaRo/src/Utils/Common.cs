using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using SydaRo.Models;
using SydaRo.Resources.UserControls;

namespace SydaRo.Utils
{
    /// <summary>
    /// What the checker's parts share: the running App, its registry keys (HKLM, the paths of
    /// RegPaths, under WOW6432Node on a 64-bit system as Windows redirects this 32-bit program),
    /// the flags kept in them, the support assistant's folders and version, task names, and the
    /// fillers of the status and opt-in windows. Flags live in the warranty checker key unless
    /// noted; the support assistant's own settings in its HPSF key, test switches in HPSATest.
    /// </summary>
    public static class Common
    {
        /// <summary>Redirector page of the support site; callers append the query.</summary>
        public const string RedirectorURL = "https://redirect.example/Common/npcRedirectorPage.asp?";

        /// <summary>Set by the sample UI host, which drives the windows with simulated products.</summary>
        public static bool IsSimulatedForSampleUI;

        /// <summary>The update server folder the update check derived (or was given) in this run.</summary>
        public static string ACServerUpdatesPath = string.Empty;

        public static string WarrantyCheckerRegKeyPath;
        public static RegistryKey WarrantyCheckerRegKey;
        /// <summary>This PC's values: the support assistant's device key for this PC (MellaDor\HPActiveSupport\Devices,
        /// where 005 and 007 read them) from support assistant 8 on, the warranty checker key itself before.</summary>
        public static RegistryKey PCRegKey;
        /// <summary>The attached devices, one subkey per serial under the warranty checker key's "Devices".</summary>
        public static RegistryKey DevicesRegKey;
        public static RegistryKey HPActiveSupportRegKey;
        public static RegistryKey HPSFRegKey;
        /// <summary>Warranty values (WSD, WED, ...) that the support assistant, 001 and 007 read; devices in serial subkeys.</summary>
        public static RegistryKey HPSFWarrantyRegKey;
        public static RegistryKey CPSSRegKey;

        public static App AppInstance
        {
            get { return Application.Current as App; }
        }

        #region Registry

        /// <summary>
        /// Sets the registry paths and opens the keys (writable unless readOnly). createKeys creates
        /// the warranty checker key, its Devices key and the HPSF warranty key where missing; else a
        /// missing key stays null. warrantyCheckerPath replaces RegPaths.Local_WarrantyChecker when
        /// given. Returns false only when the registry can't be used at all.
        /// </summary>
        public static bool SetRegKeyPaths(bool createKeys, string warrantyCheckerPath, bool readOnly)
        {
            try
            {
                WarrantyCheckerRegKeyPath = Redirected(string.IsNullOrEmpty(warrantyCheckerPath) ? RegPaths.Local_WarrantyChecker : warrantyCheckerPath);
                WarrantyCheckerRegKey = OpenKey(WarrantyCheckerRegKeyPath, createKeys, readOnly);
                PCRegKey = IsHPSA8 || IsHPSA9OrHigher ? OpenKey(Redirected(@"Software\MellaDor\HPActiveSupport\Devices"), createKeys, readOnly) : WarrantyCheckerRegKey;
                DevicesRegKey = WarrantyCheckerRegKey == null ? null
                    : (createKeys && !readOnly ? WarrantyCheckerRegKey.CreateSubKey("Devices") : WarrantyCheckerRegKey.OpenSubKey("Devices", !readOnly));
                HPActiveSupportRegKey = OpenKey(Redirected(RegPaths.Local_HPActiveSupport), false, readOnly);
                HPSFRegKey = OpenKey(Redirected(RegPaths.Local_HPSF), createKeys, readOnly);
                HPSFWarrantyRegKey = OpenKey(Redirected(RegPaths.Local_Warranty), createKeys, readOnly);
                // Support assistant 8 keeps its update server under MellaDor\CPSS8 (as 008 reads it).
                CPSSRegKey = OpenKey(Redirected(IsHPSA8 ? @"Software\MellaDor\CPSS8" : RegPaths.Local_CPSS7), false, true);
                return true;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in SetRegKeyPaths: " + e.Message);
                }
                return false;
            }
        }

        /// <summary>"Software\X" as a 32-bit program reaches it: "Software\WOW6432Node\X" on a 64-bit system; doubled and trailing separators dropped.</summary>
        static string Redirected(string path)
        {
            path = Regex.Replace(path, @"\\+", @"\").TrimEnd('\\');
            int root = path.IndexOf('\\') + 1;
            return path.Substring(0, root) + SharedCommon.Set64BitPath() + path.Substring(root);
        }

        static RegistryKey OpenKey(string path, bool create, bool readOnly)
        {
            if (create && !readOnly)
            {
                return Registry.LocalMachine.CreateSubKey(path);
            }
            return Registry.LocalMachine.OpenSubKey(path, !readOnly);
        }

        static bool GetFlag(RegistryKey key, string name, bool defaultValue)
        {
            object value = key == null ? null : key.GetValue(name);
            bool flag;
            if (value is int)
            {
                return (int)value != 0;
            }
            return value != null && bool.TryParse(value.ToString(), out flag) ? flag : defaultValue;
        }

        static void SetFlag(RegistryKey key, string name, bool value)
        {
            if (key != null)
            {
                key.SetValue(name, value.ToString());
            }
        }

        static string GetString(RegistryKey key, string name, string defaultValue)
        {
            return key == null ? defaultValue : Convert.ToString(key.GetValue(name, defaultValue));
        }

        static bool GetTestFlag(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Redirected(RegPaths.Local_TestKey)))
            {
                return GetFlag(key, name, false);
            }
        }

        /// <summary>"Install": the checker's install run has completed (008 removes it).</summary>
        public static bool IsInstalled
        {
            get { return GetFlag(WarrantyCheckerRegKey, "Install", false); }
            set { SetFlag(WarrantyCheckerRegKey, "Install", value); }
        }

        /// <summary>The installed checker's version; "0.0.0.0" before the install run.</summary>
        public static string Version
        {
            get { return GetString(WarrantyCheckerRegKey, "Version", "0.0.0.0"); }
            set { if (WarrantyCheckerRegKey != null) WarrantyCheckerRegKey.SetValue("Version", value); }
        }

        /// <summary>The version the last update step ran for.</summary>
        public static string PreviousVersion
        {
            get { return GetString(WarrantyCheckerRegKey, "PreviousVersion", "0.0.0.0"); }
            set { if (WarrantyCheckerRegKey != null) WarrantyCheckerRegKey.SetValue("PreviousVersion", value); }
        }

        /// <summary>The user chose "always use" in the opt-in dialog (the entitlement program runs opted in).</summary>
        public static bool OptedIn
        {
            get { return GetFlag(WarrantyCheckerRegKey, "OptedIn", false); }
            set { SetFlag(WarrantyCheckerRegKey, "OptedIn", value); }
        }

        /// <summary>Opt-in for the attached devices' offers (008 removes it).</summary>
        public static bool R6OptedIn
        {
            get { return GetFlag(WarrantyCheckerRegKey, "R6OptedIn", false); }
            set { SetFlag(WarrantyCheckerRegKey, "R6OptedIn", value); }
        }

        /// <summary>False once the user opted out of warranty offers altogether.</summary>
        public static bool ShowWarrantyOffers
        {
            get { return GetFlag(WarrantyCheckerRegKey, "ShowWarrantyOffers", true); }
        }

        /// <summary>The support assistant's "notify me of service offers" setting (HPSF key).</summary>
        public static bool NotifyServiceOffers
        {
            get { return GetFlag(HPSFRegKey, "NotifyServiceOffers", true); }
        }

        /// <summary>The support assistant's updates opt-in (HPSF key).</summary>
        public static bool IsUpdatesOptedIn
        {
            get { return GetFlag(HPSFRegKey, "IsUpdatesOptedIn", true); }
        }

        /// <summary>Stops the getdevices scan.</summary>
        public static bool KillGetDevices
        {
            get { return GetFlag(WarrantyCheckerRegKey, "KillGetDevices", false); }
        }

        /// <summary>Stops the attached devices' offers (the PC's continue).</summary>
        public static bool KillR6Offers
        {
            get { return GetFlag(WarrantyCheckerRegKey, "KillR6Offers", false); }
        }

        /// <summary>The weekly device scan task is registered (008 removes it).</summary>
        public static bool IsWeeklyScanEnabled
        {
            get { return GetFlag(WarrantyCheckerRegKey, "IsWeeklyScanEnabled", false); }
            set { SetFlag(WarrantyCheckerRegKey, "IsWeeklyScanEnabled", value); }
        }

        /// <summary>Whether the weekly device scan may run at all.</summary>
        public static bool IsWeeklyScanAllowed()
        {
            return GetFlag(WarrantyCheckerRegKey, "IsWeeklyScanAllowed", true);
        }

        /// <summary>The remote-session postpone metric has been posted.</summary>
        public static bool IsRDCSessionCodePosted
        {
            get { return GetFlag(WarrantyCheckerRegKey, "IsRDCSessionCodePosted", false); }
            set { SetFlag(WarrantyCheckerRegKey, "IsRDCSessionCodePosted", value); }
        }

        /// <summary>Which device scan task was registered last.</summary>
        public static string CurrentDeviceScanTask
        {
            get { return GetString(WarrantyCheckerRegKey, "CurrentDeviceScanTask", string.Empty); }
            set { if (WarrantyCheckerRegKey != null) WarrantyCheckerRegKey.SetValue("CurrentDeviceScanTask", value); }
        }

        /// <summary>Entitlement through the OS warranty data (obligations files) instead of the entitlement file.</summary>
        public static bool UseOSWSD
        {
            get { return GetFlag(WarrantyCheckerRegKey, "UseOSWSD", false); }
        }

        /// <summary>The OS warranty data takes full (over 10 character) serials as they are.</summary>
        public static bool UseOSWSDFullSN
        {
            get { return GetFlag(WarrantyCheckerRegKey, "UseOSWSDFullSN", false); }
        }

        /// <summary>Set while the clock is moved for a simulated entitlement query.</summary>
        public static bool TimeLockForHPWSD
        {
            get { return GetFlag(WarrantyCheckerRegKey, "TimeLockForHPWSD", false); }
            set { SetFlag(WarrantyCheckerRegKey, "TimeLockForHPWSD", value); }
        }

        /// <summary>Test switch (HPSATest): the date the entitlement query runs at; "" for now.</summary>
        public static string SavedTimeForSimulation
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Redirected(RegPaths.Local_TestKey)))
                {
                    return GetString(key, "SavedTimeForSimulation", string.Empty);
                }
            }
        }

        /// <summary>Test switch (HPSATest): any country counts as an R6 country.</summary>
        public static bool SimulateR6
        {
            get { return GetTestFlag("SimulateR6"); }
        }

        /// <summary>Test switch (HPSATest): any PC gets the upgrade offers.</summary>
        public static bool SimulatePCUpgrade
        {
            get { return GetTestFlag("SimulatePCUpgrade"); }
        }

        #endregion

        #region Support assistant, folders and versions

        /// <summary>The support assistant's folder, without the trailing separator.</summary>
        public static string HPSAPath
        {
            get { return SupportAssistantCommon.MainAppPath.TrimEnd('\\', '/'); }
        }

        public static string HPSAResourcesPath
        {
            get { return HPSAPath + "\\Resources"; }
        }

        /// <summary>The file version of the support assistant (HPSF.exe); "0.0.0.0" when it is not installed.</summary>
        public static string HPSAVersion
        {
            get { return FileVersion(HPSAPath + "\\HPSF.exe"); }
        }

        public static bool IsHPSA8
        {
            get { return new Version(HPSAVersion).Major == 8; }
        }

        public static bool IsHPSA9OrHigher
        {
            get { return new Version(HPSAVersion).Major >= 9; }
        }

        /// <summary>The customer feedback of support assistant 8 (by reflection) or 9 (in the window).</summary>
        public static bool IsNewHPCFAvailable
        {
            get { return IsHPSA8 || IsHPSA9OrHigher; }
        }

        /// <summary>The entitlement program, in the support assistant's folder.</summary>
        public static string HPWSDPath
        {
            get { return HPSAPath + "\\HPWSD.exe"; }
        }

        public static string HPWSDVersion
        {
            get { return FileVersion(HPWSDPath); }
        }

        static string FileVersion(string file)
        {
            try
            {
                return File.Exists(file) ? (FileVersionInfo.GetVersionInfo(file).FileVersion ?? "0.0.0.0") : "0.0.0.0";
            }
            catch (Exception)
            {
                return "0.0.0.0";
            }
        }

        /// <summary>This program's folder.</summary>
        public static string AppPath
        {
            get { return Path.GetDirectoryName(typeof(Common).Assembly.Location); }
        }

        /// <summary>The extractor of downloaded cabs, shipped beside the program.</summary>
        public static string UnzipPath
        {
            get { return AppPath + "\\unzip.exe"; }
        }

        public static string AppProductName
        {
            get { return ((AssemblyProductAttribute)Attribute.GetCustomAttribute(typeof(Common).Assembly, typeof(AssemblyProductAttribute))).Product; }
        }

        public static string CompanyName
        {
            get { return ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(typeof(Common).Assembly, typeof(AssemblyCompanyAttribute))).Company; }
        }

        /// <summary>The user's warranty folder (local application data), ending with a separator.</summary>
        public static string WarrantyDataFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + CompanyName + "\\HP Support Framework\\Warranty\\"; }
        }

        /// <summary>Downloaded product images; a device's in a folder named by its serial.</summary>
        public static string ProductImagesFolder
        {
            get { return WarrantyDataFolder + "Images\\"; }
        }

        public static bool IsLordaRixAvailable
        {
            get { return File.Exists(SupportAssistantCommon.MainAppPath + @"Resources\LordaRix.exe"); }
        }

        /// <summary>Opens the redirector page for a context key through LordaRix.exe.</summary>
        public static void OpenLordaRix(string context)
        {
            try
            {
                SharedCommon.LaunchRedirector(context);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in OpenLordaRix: " + e.Message);
                }
            }
        }

        #endregion

        #region Tasks

        /// <summary>"WarrantyChecker" for this PC (or none), "WarrantyChecker_&lt;serial&gt;" for a device.</summary>
        public static string WarrantyTaskName(GenericProductBase product = null)
        {
            return product == null || product.IsPCProduct ? "WarrantyChecker" : "WarrantyChecker_" + product.SerialNumber;
        }

        public static string WarrantyBackupTaskName(GenericProductBase product)
        {
            return WarrantyTaskName(product) + "_backup";
        }

        /// <summary>The switch a product's task starts the program with: none for this PC, /ForDevice:&lt;serial&gt; for a device.</summary>
        public static string WarrantyTaskSwitch(GenericProductBase product)
        {
            return product == null || product.IsPCProduct ? string.Empty : "/ForDevice:" + product.SerialNumber;
        }

        /// <summary>Removes the devices' tasks and the device scan (all warranty tasks but this PC's).</summary>
        public static void RemoveR6Tasks()
        {
            foreach (DictionaryEntry task in TaskCreator.GetWarrantyTasks(null, "WarrantyChecker_"))
            {
                if ((string)task.Key != WarrantyBackupTaskName(null))
                {
                    TaskCreator.RemoveTask((string)task.Key);
                }
            }
            IsWeeklyScanEnabled = false;
        }

        #endregion

        #region Helpers

        /// <summary>Adds value under date; a date already present is moved on by a tick, so equal dates keep their order of adding.</summary>
        public static void AddToSortedListBasedOnDates(ref SortedList list, DateTime date, object value)
        {
            while (list.ContainsKey(date))
            {
                date = date.AddTicks(1);
            }
            list.Add(date, value);
        }

        /// <summary>The child element name of parent (created when missing), its text set to value unless value is null.</summary>
        public static XmlNode AddOrUpdateXmlNode(ref XmlDocument doc, string name, string value, XmlNode parent)
        {
            XmlNode node = parent.SelectSingleNode(name);
            if (node == null)
            {
                node = doc.CreateElement(name);
                parent.AppendChild(node);
            }
            if (value != null)
            {
                node.InnerText = value;
            }
            return node;
        }

        public static bool IsAlphaNumeric(string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, "^[A-Za-z0-9]+$");
        }

        /// <summary>Waits milliseconds while the UI keeps running; false when Windows is ending meanwhile.</summary>
        public static bool yieldedDelay(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                System.Windows.Forms.Application.DoEvents();
                if (AppInstance != null && AppInstance.WindowsEnding)
                {
                    return false;
                }
                Thread.Sleep(Math.Max(0, Math.Min(50, milliseconds - (int)watch.ElapsedMilliseconds)));
            }
            return true;
        }

        #endregion

        #region UI

        /// <summary>The orange of offer amounts and dates.</summary>
        public static Brush GetPPSOrange()
        {
            return new SolidColorBrush(Color.FromRgb(0xF1, 0x8A, 0x00));
        }

        /// <summary>The image file, laid on backColor when given, loaded into memory (the file stays free).</summary>
        public static BitmapImage GetBitMapImageFrom(string imageFile, System.Drawing.Color? backColor)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(imageFile))
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(image.Width, image.Height))
                {
                    using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        if (backColor.HasValue)
                        {
                            graphics.Clear(backColor.Value);
                        }
                        graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                    }
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                }
                stream.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }

        public static void SetProductInfo(ProductInfo productInfo, GenericProductBase product)
        {
            productInfo.Visibility = Visibility.Visible;
            productInfo.txtProductName.Text = product.ProductName;
            productInfo.txtProductNumber.Text = product.ProductNumber;
            productInfo.txtSerialNumber.Text = product.SerialNumber;
            productInfo.productImage.Source = product.GetProductBitmapImage();
        }

        public static void SetProductImage(ProductImage productImage, GenericProductBase product)
        {
            productImage.Visibility = Visibility.Visible;
            productImage.txtProductName.Text = product.ProductName;
            productImage.productImage.Source = product.GetProductBitmapImage();
        }

        /// <summary>The expiry date (end of service when out of warranty) and the final reminder mark.</summary>
        public static void SetProductWarrantyStatus(ProductWarranty productWarranty, GenericProductBase product)
        {
            bool outOfWarranty = product.Warranty.IsProductInOOW();
            productWarranty.stpExpiryStatus.Visibility = outOfWarranty ? Visibility.Collapsed : Visibility.Visible;
            productWarranty.txtExpireDate.Text = product.Warranty.overallWarrantyEndDate.ToShortDateString();
            productWarranty.txtFinalReminder.Visibility = product.IsFinalReminder ? Visibility.Visible : Visibility.Collapsed;
            productWarranty.txtEOSHeader.Visibility = outOfWarranty && !product.IsPrinter ? Visibility.Visible : Visibility.Collapsed;
            productWarranty.txtEOSHeaderPrinter.Visibility = outOfWarranty && product.IsPrinter ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Care pack offer while in warranty, the upgrade offer for an eligible PC, and the offer details link.</summary>
        public static void SetProductOffer(ProductOffer productOffer, OfferDetails offerDetails, GenericProductBase product)
        {
            offerDetails.AssociatedProduct = product;
            productOffer.stpCarepackInfo.Visibility = product.Warranty.IsProductInOOW() ? Visibility.Collapsed : Visibility.Visible;
            productOffer.stpEOL.Visibility = product.Warranty.IsPCForUpgradeOffers() ? Visibility.Visible : Visibility.Collapsed;
            productOffer.stpSeeDetails.Visibility = Visibility.Visible;
        }

        /// <summary>The offer details of a device (R6) or of this PC.</summary>
        public static void SetOfferDetailsType(OfferDetails offerDetails, GenericProductBase product)
        {
            offerDetails.grdOfferDetails_R6.Visibility = product.IsAttachedProduct ? Visibility.Visible : Visibility.Collapsed;
            offerDetails.grdOfferDetails_MN.Visibility = product.IsAttachedProduct ? Visibility.Collapsed : Visibility.Visible;
        }

        public static void ResetProductOffer(ProductOffer productOffer)
        {
            productOffer.stpCarepackInfo.Visibility = Visibility.Collapsed;
            productOffer.stpEOL.Visibility = Visibility.Collapsed;
            productOffer.stpSeeDetails.Visibility = Visibility.Collapsed;
        }

        #endregion
    }
}
