using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SydaRo.Views;
using SydaRo.Resources.Controls;
using SydaRo.Utils;

using Microsoft.VisualBasic;

namespace SydaRo
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
		/// <summary>
		/// Opt-in window. ExpireOnOptIn creates a fresh one for each prompt and sets this back to
		/// null after closing it, while SimulateUI keeps reusing one. UpdateCountryCodeInUI only
		/// relabels it while it is non-null.
		/// </summary>
		public Optin OptInDialog;
		/// <summary>
		/// Status window. Whether it is null is itself a signal: Application_Exit only counts a
		/// reminder and removes the backup task when it is set. MainLogic and ExpireOnOptIn clear
		/// it on paths where nothing was shown, so the exit logic treats those runs as having no
		/// window.
		/// </summary>
		public ReminderStatus StatusWindow;
		/// <summary>
		/// Window most recently made current by SimulateUI, ExpireOnOptIn or UpdateStatusWindow.
		/// SimulateUI treats null as its first call and only then sets up the registry paths and
		/// the simulated products.
		/// </summary>
		private System.Windows.Window CurrentWindow;
		/// <summary>
		/// Video player window, opened by ShowVideoPlayer and closed and released by CloseUI(2).
		/// </summary>
		public SydaRo.Views.VideoPlayer VideoWindow;

		/// <summary>
		/// Set by QueryAndProcessTimingLogic when the product number cannot be found or the
		/// entitlement query or its parsing fails. Nothing in this file clears it, so once set it
		/// forces the ErrorMessage UI type for the rest of the run.
		/// </summary>
		private bool ShowErrorStatus;
		/// <summary>
		/// Set by PostponeOnWarrantyErrors when a recheck task was scheduled, and cleared when the
		/// recheck limit is reached. UpdateStatusWindow uses it to show the retry text, and the
		/// close handlers use it to turn a close of the error window into a future campaign task.
		/// </summary>
		private bool ShowRetryTomorrow;
		/// <summary>
		/// True once the user session is ending. ExpireOnTimingLogic also sets it when it
		/// suppresses the window at Day45BeforeED. While it is true, Application_Exit neither
		/// counts a reminder nor removes the backup task, and MainLogic returns right after the
		/// opt-in step.
		/// </summary>
		public bool WindowsEnding;

		/// <summary>
		/// Set by UpdateStatusWindow when an offer screen is going to be shown. Application_Exit
		/// then adds one to CurrentProduct.ReminderCount, and MainLogic stops the product once that
		/// count exceeds 20, with "Too many reminders".
		/// </summary>
		private bool ReminderTobeIncremented;

		/// <summary>
		/// Created in Application_Startup after registry setup succeeds and before the
		/// duplicate-instance check, so even a second instance that quits at once reaches
		/// PostMetrics with an object. It stays null on the earlier shutdown path and in sample-UI
		/// mode.
		/// </summary>
		public SydaRo.Models.UsageMetrics MetricsObj;

		/// <summary>
		/// The computer itself, rebuilt in several startup paths. Its AttachedProducts collection
		/// supplies the device products and is the reference for spacing device tasks.
		/// </summary>
		public SydaRo.Models.ComputerProduct ComputerProductInst;
		/// <summary>
		/// The product this run is about: either the same object as ComputerProductInst or an entry
		/// of its AttachedProducts chosen by serial in the OnScheduleForDevice path. Most methods
		/// below read it without a null check, relying on MainLogic only being reached with it set.
		/// </summary>
		public SydaRo.Models.GenericProductBase CurrentProduct;

		/// <summary>
		/// Makes IsDashboardApplicable post the dashboard product count at most once per process.
		/// </summary>
		private bool dashboardProductsCountPosted;

		/// <summary>
		/// Drives the windows in sample-UI mode without any scheduling. The first call (no current
		/// window yet) sets up registry paths, logs a session header and installs the supplied
		/// products as the PC and the current product. windowType 0 selects the opt-in dialog and 1
		/// the status window, each created once; any other value leaves the current window
		/// unchanged. The ref parameters are only read. ShowWindow and CloseUI then show or hide
		/// the selected window.
		/// </summary>
		public void SimulateUI(ref SydaRo.Models.GenericProductBase simulatedProduct, ref SydaRo.Models.ComputerProduct simulatedPC, int windowType)
		{
			if (this.CurrentWindow == null)
			{
				Common.SetRegKeyPaths(false, "", false);
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("============Begin " + Common.AppProductName + " v" + System.Windows.Forms.Application.ProductVersion + "============", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
				this.ComputerProductInst = simulatedPC;
				this.CurrentProduct = simulatedProduct;
			}
			// Later calls only switch windows; the products stay those given on the first call.
			if (windowType == 0)
			{
				if (this.OptInDialog == null)
				{
					this.OptInDialog = new Optin();
				}
				this.CurrentWindow = this.OptInDialog;
			}
			else if (windowType == 1)
			{
				if (this.StatusWindow == null)
				{
					this.StatusWindow = new ReminderStatus();
				}
				this.CurrentWindow = this.StatusWindow;
			}
		}

		////----
		private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
		{
			// In sample-UI mode startup does nothing, and the windows are driven through
			// SimulateUI, ShowWindow and CloseUI instead; Application_Exit likewise returns at
			// once.
			if (Common.IsSimulatedForSampleUI)
			{
				return;
			}

			// Without registry paths nothing can be stored, so the process ends before logging,
			// metrics or session hooks are set up. Application_Exit then finds MetricsObj null and
			// sends nothing.
			if (!Common.SetRegKeyPaths(false, "", false))
			{
				this.Shutdown();
				return;
			}

			try
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("============Begin " + System.Windows.Forms.Application.ProductName + " v" + System.Windows.Forms.Application.ProductVersion + "============", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(Environment.CommandLine, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				// Lets WindowsEnding be set if the user logs off or shuts down while a window is
				// open. The handler is removed again in Application_Exit.
				Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SessionEndingEventHandler);
				this.MetricsObj = new SydaRo.Models.UsageMetrics();

				// PreInstanceCheck counts processes with this process's name, itself included, so
				// a second copy started while one is running quits here.
				if (this.PreInstanceCheck())
				{
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Running instance detected, quitting", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}
					this.Shutdown();
					return;
				}

				try
				{
					// Enables TLS 1.0, 1.1 and 1.2 for the web requests made later in the run. A
					// failure to set this is ignored so that startup continues.
					System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
				}
				catch
				{
				}

				// Fills the static ExecutionMode and DeviceSerial that every branch below reads.
				CommandLineOptions.ParseCommandLine(e.Args);
				// The update check runs before any mode-specific work and only for these four
				// modes. PerformUpdateIfAvailable itself also requires the registry key, IsHPSA8,
				// a connection and the user's update opt-in.
				if (CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.OnScheduleForDevice || CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.PreInstall || CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.default_InstallFix || CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.WeeklyScanForR6)
				{
					this.PerformUpdateIfAvailable();
				}

				// Collects reasons to skip the main work. Several checks in one branch may set it,
				// and none clears it.
				bool exitOut = false;
				switch (CommandLineOptions.ExecutionMode)
				{
					// Both install modes create the computer product and its first task. Only
					// PreInstall first checks that the product line (with family code 0) and the
					// country are eligible, and only PreInstall registers the weekly device scan.
					case CommandLineOptions.ExecutionModeType.PreInstall:
					case CommandLineOptions.ExecutionModeType.InstallActivate:
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("install mode - initializing " + Common.AppProductName, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}
						bool isEligible = true;
						if (CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.PreInstall)
						{
							string mCurrentProductLine = SydaRo.Models.SystemInfo.GetPCProductLine();
							if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("product line=" + mCurrentProductLine, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
							}
							if ((!SydaRo.Models.warrantyInfo.IsProductLineEligible(mCurrentProductLine, 0)) || (!SydaRo.Models.warrantyInfo.IsValidCountryForOffers("")))
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Invalid product line or country for pre-install activation", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
								}
								isEligible = false;
							}

						}

						// The key is created only when it is missing and the machine is eligible.
						// The next condition reads WarrantyCheckerRegKey again, so it continues
						// only if creation worked. The & operator evaluates both sides but gives
						// the same result as && here.
						if (Common.WarrantyCheckerRegKey == null & isEligible)
						{
							Common.SetRegKeyPaths(true, "", false);
						}

						if (Common.WarrantyCheckerRegKey != null & isEligible)
						{
							this.ComputerProductInst = new SydaRo.Models.ComputerProduct();
							this.CurrentProduct = this.ComputerProductInst;

							// On machines where IsHPMachine is false, installation is marked
							// complete without registering a task or initializing the product.
							// Otherwise the initial task is registered with a 30-minute delay, and
							// the install marks, Initialize and the weekly scan follow only if
							// that registration succeeded.
							if (!SydaRo.Models.ComputerProduct.IsHPMachine)
							{
								Common.IsInstalled = true;
								Common.Version = System.Windows.Forms.Application.ProductVersion;
							}
							else if (SydaRo.Utils.TaskCreator.RegisterTask(Common.WarrantyTaskName(this.CurrentProduct), Common.AppProductName + ": Initial task", string.Empty, new TimeSpan(0, 30, 0), DateTime.MinValue, false, false))
							{
								Common.IsInstalled = true;
								Common.Version = System.Windows.Forms.Application.ProductVersion;

								this.CurrentProduct.Initialize();

								if (Common.IsWeeklyScanAllowed() && CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.PreInstall)
								{
									RegisterWeeklyDeviceScan();
								}
							}
						}
						break;
					// Only prepares the key and the computer product. With no status window
					// created, the shutdown block after the switch ends the process.
					case CommandLineOptions.ExecutionModeType.GetPCOIDForHPSA:
						Common.SetRegKeyPaths(true, "", false);
						this.ComputerProductInst = new SydaRo.Models.ComputerProduct();
						break;
					case CommandLineOptions.ExecutionModeType.GetWarrantyForHPSA:
						Common.SetRegKeyPaths(true, "", false);
						break;
					// Both scan modes force the key to exist and drop the device-scan backup task
					// that SetupRDCSessionTask registers, since this run performs the scan itself.
					case CommandLineOptions.ExecutionModeType.DeviceScanForHPSA:
					case CommandLineOptions.ExecutionModeType.WeeklyScanForR6:
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Calling SetRegKeyPaths with forcing to create key", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}
						Common.SetRegKeyPaths(true, "", false);
						TaskCreator.RemoveTask("WarrantyChecker_DeviceScan_backup");

						// The weekly R6 scan runs only if warranty offers are globally on, the
						// weekly scan is allowed, and service offers are not opted out. When
						// TerminateOnNoServiceOffers stops the run, it also removes the scan
						// tasks. The HPSA scan mode only checks KillGetDevices.
						if (CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.WeeklyScanForR6)
						{
							if (Common.ShowWarrantyOffers)
							{
								if (!Common.IsWeeklyScanAllowed())
								{
									exitOut = true;
								}
								else if (TerminateOnNoServiceOffers())
								{
									exitOut = true;
								}
							}
							else
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("User had globally opted out of warranty offers. Quitting", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
								}
								exitOut = true;
							}
						}
						else if (Common.KillGetDevices)
						{
							exitOut = true;
						}

						if (!exitOut)
						{
							PerformDeviceScanAndScheduleTasks();
						}

						break;
					// Scheduled runs for the PC or for one device. Without the registry key the
					// product was never installed, so nothing is done.
					case CommandLineOptions.ExecutionModeType.OnScheduleForPC:
					case CommandLineOptions.ExecutionModeType.OnScheduleForDevice:
						if (Common.WarrantyCheckerRegKey == null)
						{
							exitOut = true;
							break;
						}

						if (CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.OnScheduleForDevice)
						{
							// The device path builds the computer with the serial from the command
							// line and first looks the device up in AttachedProducts by that full
							// serial. CurrentProduct stays null if DeviceSerial is null or nothing
							// matches, which ends the run below.
							this.ComputerProductInst = new SydaRo.Models.ComputerProduct(CommandLineOptions.DeviceSerial);
							if (CommandLineOptions.DeviceSerial != null)
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Attempting to create device from serial: " + CommandLineOptions.DeviceSerial, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
								}
								if (this.ComputerProductInst.AttachedProducts.Contains(CommandLineOptions.DeviceSerial))
								{
									this.CurrentProduct = (SydaRo.Models.GenericProductBase)this.ComputerProductInst.AttachedProducts[CommandLineOptions.DeviceSerial];
								}

								// When the full serial is not found, the tasks named after it (the
								// main task and its _backup twin) are removed before the first ten
								// characters are tried. Example: serial "ABCDEFGHIJKL" is retried
								// as "ABCDEFGHIJ"; a serial of ten characters or fewer gets no
								// second lookup.
								if (this.CurrentProduct == null)
								{
									TaskCreator.RemoveTask(Common.WarrantyTaskName(null) + "_" + CommandLineOptions.DeviceSerial);
									TaskCreator.RemoveTask(Common.WarrantyTaskName(null) + "_" + CommandLineOptions.DeviceSerial + "_backup");

									if (CommandLineOptions.DeviceSerial.Length > 10)
									{
										string shortSerial = CommandLineOptions.DeviceSerial.Substring(0, 10);
										if (this.ComputerProductInst.AttachedProducts.Contains(shortSerial))
										{
											this.CurrentProduct = (SydaRo.Models.GenericProductBase)this.ComputerProductInst.AttachedProducts[shortSerial];
										}
									}
								}
							}
						}
						else
						{
							this.ComputerProductInst = new SydaRo.Models.ComputerProduct();
							this.CurrentProduct = this.ComputerProductInst;
						}

						if (this.CurrentProduct == null)
						{
							if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("CurrentProduct is null, serial number could not be converted to a device", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
							}
							exitOut = true;
						}
						else
						{
							// Existing tasks for the product are removed before any check, so the
							// task registered later in this run decides when it runs next. That
							// task may be a backup, reminder, postpone or future campaign task.
							this.CurrentProduct.RemoveTasks();

							// These checks are not exclusive: each one runs even after an earlier
							// one set exitOut. TerminateOnNoServiceOffers below can therefore
							// still terminate a product that was already being skipped.
							if (this.CurrentProduct.IsTerminated)
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Warranty checker has been terminated for current product. Quitting", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
								}
								exitOut = true;
							}

							if (!Common.ShowWarrantyOffers)
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("User had globally opted out of warranty offers. Quitting", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
								}
								exitOut = true;
							}

							// KillR6Offers removes the R6 tasks in every case but stops only
							// device runs; a PC run continues.
							if (Common.KillR6Offers)
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("KillR6Offers is set. Quitting", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
								}
								Common.RemoveR6Tasks();
								if (CurrentProduct != ComputerProductInst)
								{
									exitOut = true;
								}
							}

							if (TerminateOnNoServiceOffers())
							{
								exitOut = true;
							}
						}

						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("exitOut=" + exitOut.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}

						if (!exitOut)
						{
							// The backup task is registered before MainLogic, so a run 30 minutes
							// from now exists if this one does not finish normally. The normal
							// exits below and in Application_Exit remove it again.
							this.SetupBackupTask();
							this.MainLogic();
						}
						break;
				}

				// If MainLogic left a loaded status window, the process keeps running and the
				// window's callbacks decide when it ends. Otherwise the backup task is removed and
				// the process exits now.
				if (this.StatusWindow == null || !this.StatusWindow.IsLoaded)
				{
					if (this.CurrentProduct != null)
					{
						this.CurrentProduct.RemoveBackupTask();
					}
					this.Shutdown();
				}

			}
			catch (Exception exF)
			{
				// Any exception during startup is logged and the process is shut down. This path
				// does not call RemoveBackupTask itself; Application_Exit removes it only when
				// StatusWindow is set.
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in startup : " + exF.Message + "\r\n" + exF.StackTrace, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				try
				{
					this.Shutdown();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Returns true when the user has opted out of service offers. In that case the current
		/// product (if any) is terminated with "Opt out of service offers" (termination code 27),
		/// both device-scan tasks are removed, and IsWeeklyScanEnabled is cleared so
		/// RegisterWeeklyDeviceScan registers afresh if offers are allowed again. Otherwise it
		/// returns false and changes nothing.
		/// </summary>
		private bool TerminateOnNoServiceOffers()
		{
			if (!Common.NotifyServiceOffers)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("User opted out of service offers in HPSA. Quitting", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
				if (this.CurrentProduct != null)
				{
					TerminateWarrantyForProduct("Opt out of service offers", this.CurrentProduct);
				}

				TaskCreator.RemoveTask("WarrantyChecker_DeviceScan_backup");
				TaskCreator.RemoveTask("WarrantyChecker_DeviceScan");
				Common.IsWeeklyScanEnabled = false;

				return true;
			}
			return false;
		}

		////---
		private void Application_Exit(object sender, ExitEventArgs e)
		{
			if (Common.IsSimulatedForSampleUI)
			{
				return;
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Application_Exit", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			// A session ending while the window is open does not count as a reminder and leaves
			// the backup task in place. Runs that never created a status window also skip this
			// block.
			if (!this.WindowsEnding && this.StatusWindow != null)
			{
				if (this.ReminderTobeIncremented)
				{
					// Each shown offer screen adds one. For example, a ReminderCount of 20 becomes
					// 21, and the next MainLogic run terminates the product because the count now
					// exceeds 20.
					this.CurrentProduct.ReminderCount = this.CurrentProduct.ReminderCount + 1;
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Setting reminder count to " + this.CurrentProduct.ReminderCount.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}
				}

				if (this.CurrentProduct != null)
				{ 
					this.CurrentProduct.RemoveBackupTask();
				}
			}

			// Metrics are sent on every non-sample exit, including the duplicate-instance and
			// failed-startup exits, after the reminder count has been updated.
			this.PostMetrics();

			Microsoft.Win32.SystemEvents.SessionEnding -= SessionEndingEventHandler;

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("============End session============\r\n", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}
		}

		private void SessionEndingEventHandler(object sender, Microsoft.Win32.SessionEndingEventArgs e)
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("windows logoff/shutdown\r\n", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);					
			}
			this.WindowsEnding = true;
		}

		/// <summary>
		/// Watches the user's geographic location value under HKCU\Control Panel\International\Geo
		/// and calls OnCountryLocationChanged when it changes, so an open window follows a country
		/// change made while it is displayed.
		/// </summary>
		private void AddRegMonHandler()
		{
			RegistryMonitor rMon = new RegistryMonitor(Microsoft.Win32.RegistryHive.CurrentUser, @"Control Panel\International\Geo");
			rMon.RegChanged += OnCountryLocationChanged;
			rMon.Start();
		}

		#region HP.SupportFramework Bootstrapper

		/// <summary>
		/// Decides for CurrentProduct whether to prompt for opt-in, show a status or offer,
		/// postpone, or terminate. ExitReson carries the decision from step to step: each block
		/// runs only while it is empty. "postpone" means a task for a later run has already been
		/// registered, and any other text ends in TerminateWarrantyForProduct. Requires
		/// CurrentProduct and ComputerProductInst to be set, which Application_Startup checks
		/// before calling.
		/// </summary>
		void MainLogic()
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Entered mainLogic", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			// The location monitor is started before the checks so that a country change during
			// any window shown below is picked up.
			this.AddRegMonHandler();

			string ExitReson = string.Empty;
			// Country eligibility is checked first. A failing country yields "Country: <code>",
			// which TerminateWarrantyForProduct maps to termination code 5.
			if (!SydaRo.Models.warrantyInfo.IsValidCountryForOffers(""))
			{
				ExitReson = "Country: " + SydaRo.Models.SystemInfo.CountryCode;
			}
			else if (!string.IsNullOrEmpty(this.CurrentProduct.ProductLineCode) && !SydaRo.Models.warrantyInfo.IsProductLineEligible(this.CurrentProduct.ProductLineCode, this.CurrentProduct.HardwareFamilyCode))
			{
				// An empty ProductLineCode skips the product-line check rather than failing it.
				ExitReson = "Product line not eligible: " + this.CurrentProduct.ProductLineCode;
			}

			if (ExitReson == string.Empty)
			{
				// A valid serial and a Warranty object are both required, and a missing Warranty
				// is reported as "invalid serial#". Monitors ("MON") are the only group allowed an
				// empty product number.
				if ((this.CurrentProduct.IsValidSerial() && this.CurrentProduct.Warranty != null))
				{
					if (this.CurrentProduct.ProductNumber == string.Empty && this.CurrentProduct.ProductLineGroup != "MON") //we allow monitors not to have product numbers
					{
						ExitReson = "invalid product#";
					}
				}
				else
				{
					ExitReson = "invalid serial#";
				}
			}

			if (ExitReson == string.Empty && SydaRo.Models.warrantyInfo.IsValidCountryForOffers(""))
			{
				// Attached devices outside an R6 country return here with no reason set. Nothing
				// is terminated, and MainLogic registers no task on this path.
				if (this.CurrentProduct.IsAttachedProduct)
				{
					if (!SydaRo.Models.warrantyInfo.IsCountryForR6())
					{
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Not an R6 country, so its not applicable: " + SydaRo.Models.SystemInfo.CountryCode, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}
						return;
					}
				}
				else if (this.CurrentProduct.ProductLineGroup == "NPC" || this.CurrentProduct.ProductLineGroup == "BNB") //for attached, there is no REGION CODE in product numbers
				{
					// Only NPC and BNB products are region-checked here, and the check runs on
					// ComputerProductInst. A mismatch postpones to a future campaign instead of
					// terminating.
					if (!this.ComputerProductInst.IsProductValidForRegionCountry())
					{
						SetFutureCampaignTask(this.CurrentProduct, "Region code mismatch");
						ExitReson = "postpone"; ;
					}
					else if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Valid region code in product number", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}
				}
			}

			if (ExitReson == string.Empty)
			{
				// More than 30 entitlement queries or more than 20 shown reminders ends the
				// product. "Too many reminders" maps to termination code 28, while "Too many HPWSD
				// calls" has no mapping and is recorded with code 0.
				if (this.CurrentProduct.ESCount > 30)
				{
					ExitReson = "Too many HPWSD calls";
				}
				else if (this.CurrentProduct.ReminderCount > 20)
				{
					ExitReson = "Too many reminders";
				}
			}

			if (ExitReson == string.Empty && this.CurrentProduct.Warranty != null)
			{
				// The three cases are ordered. A care pack while still in warranty postpones any
				// product. A PC whose WarrantyStartDate is the default year 1 is terminated. A
				// monitor reaches its branch only when a care pack is found and it is already out
				// of warranty.
				if (this.CurrentProduct.Warranty.carePackFound && !this.CurrentProduct.Warranty.IsProductInOOW())
				{
					SetFutureCampaignTask(this.CurrentProduct, "Care pack detected");
					ExitReson = "postpone"; ;
				}
				else if (this.CurrentProduct.IsPCProduct)
				{
					if (this.CurrentProduct.Warranty.WarrantyStartDate.Year == 1)
					{
						ExitReson = "invalid WSD/BOD";
					}
				}
				else if (this.CurrentProduct.ProductLineGroup == "MON" && this.CurrentProduct.Warranty.carePackFound)
				{
					SetFutureCampaignTask(this.CurrentProduct, "PC Care pack detected");
					ExitReson = "postpone"; ;
				}
			}

			if (ExitReson == string.Empty)
			{
				// Warranty is non-null from here on, because a missing Warranty already set
				// "invalid serial#". An obsolete product is postponed only before its EOSDate;
				// from that date on it continues.
				if (DateTime.Now < CurrentProduct.EOSDate && CurrentProduct.IsObsolete)
				{
					SetFutureCampaignTask(this.CurrentProduct, "Product Obsolete");
					ExitReson = "postpone"; ;
				}
				else if (!this.CurrentProduct.Warranty.IsProductInOOW() && this.CurrentProduct.IsCarepackNotFound)
				{
					SetFutureCampaignTask(this.CurrentProduct, "No carepack link found");
					ExitReson = "postpone"; ;
				}
				else if (this.CurrentProduct.CarepackEnabled)
				{
					// A CarepackPostponeDate with a year above 1 is a set date. Until that day has
					// passed, SetupCPLinkUnavailableTask postpones the run to it. Otherwise
					// ThrottleEnable can postpone by a number of days derived from ThrottlePeriod.
					if (this.CurrentProduct.CarepackPostponeDate.Year > 1 && DateTime.Today <= this.CurrentProduct.CarepackPostponeDate)
					{
						ExitReson = "postpone";
						SetupCPLinkUnavailableTask();
					}
					else if (this.CurrentProduct.ThrottleEnable())
					{
						ExitReson = "postpone";
						SetupCPThrottleTask();
					}
				}
				else
				{
					SetFutureCampaignTask(this.CurrentProduct, "Carepack disabled");
					ExitReson = "postpone"; ;
				}
			}

			//Now start looking at dates and other things
			if (ExitReson != string.Empty)
			{
				// Postponed checks have already scheduled their next run, so only real failure
				// reasons mark the product terminated.
				if (ExitReson != "postpone")
				{
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(ExitReson + ", terminating checker", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}

					TerminateWarrantyForProduct(ExitReson, this.CurrentProduct);
				}
				return;
			}
			else if (this.CurrentProduct.Warranty.IsPastEligibilityPeriod())
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Past expiry + " + this.CurrentProduct.Warranty.EligibilityPeriodDaysAfterExpiryForPW.ToString() + "days", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
				// Past the eligibility window the product is not terminated. It is moved to a
				// future campaign, whose date SetFutureCampaignTask derives from the warranty
				// state.
				SetFutureCampaignTask(this.CurrentProduct, "Past grace period");
				return;
			}

			try
			{
				// A PC needs only the general opt-in; an attached device needs both the R6 opt-in
				// and the general one.
				bool alOptedIn = Common.OptedIn;

				if (this.CurrentProduct.IsAttachedProduct)
				{
					alOptedIn = Common.R6OptedIn && Common.OptedIn;
				}
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug & alOptedIn)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Already opted in", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				// From EOSDate on, the opt-in prompt is skipped and the run behaves as if opted
				// in. QueryAndProcessTimingLogic also skips the entitlement query from that date.
				if (DateTime.Today >= this.CurrentProduct.EOSDate)
				{
					alOptedIn = true;
				}
				if (alOptedIn)
				{
					if (ConnectivityCheck.isInternetConnected(Common.WarrantyCheckerRegKey))
					{
						// An in-warranty product that still needs its care pack link waits for it
						// through SetupCPLinkUnavailableTask instead of showing anything.
						if (!this.CurrentProduct.Warranty.IsProductInOOW() && this.CurrentProduct.NeedToPullCarepackLink())
						{
							this.SetupCPLinkUnavailableTask();

							return;
						}

						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("internet connected", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}

						// Opted-in runs check gating with the final-offer exemption and then go
						// straight to the timing logic as a scheduled run (followingOptin false).
						// That mode hides error screens and re-checks gating before showing.
						ExitReson = this.CheckGatingConditions(true);

						if (ExitReson == string.Empty)
						{
							ExitReson = this.QueryAndProcessTimingLogic(false);
						}
					}
					else
					{
						// No connection: try again in one hour.
						this.SetupInternetUnavailableTask(new TimeSpan(1, 0, 0));
						return;
					}
				}
				else
				{
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Not opted in so far", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}

					// Whole days since the warranty start, truncated. Example: a start 10 days and
					// 5 hours ago gives 10. With DaysAfterBODFor1stReminder at 30, the else branch
					// schedules the first run for 30 days after the start, in a task named
					// "OptInTask".
					int daysAfterBOD = (int)(DateTime.Now - this.CurrentProduct.Warranty.WarrantyStartDate).TotalDays;
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("currentProduct.WarrantyInformation.warrantyStartDate = " + this.CurrentProduct.Warranty.WarrantyStartDate + "; daysAfterBOD=" + daysAfterBOD.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}
					if (daysAfterBOD >= this.CurrentProduct.Warranty.DaysAfterBODFor1stReminder)
					{
						if (ConnectivityCheck.isInternetConnected(Common.WarrantyCheckerRegKey))
						{
							if (!this.CurrentProduct.Warranty.IsProductInOOW() && this.CurrentProduct.NeedToPullCarepackLink())
							{
								this.SetupCPLinkUnavailableTask();

								return;
							}

							// The status window object is created before the opt-in dialog so that
							// ExpireOnOptIn can discard it on its offline path. If the session
							// ended while the modal dialog was open, the window is dropped and the
							// run ends.
							this.StatusWindow = new ReminderStatus();
							ExitReson = this.ExpireOnOptIn();

							if (this.WindowsEnding)
							{
								this.StatusWindow = null;
								return;
							}

							if (ExitReson == string.Empty)
							{
								dummy dummyObj = new dummy();

								//show updateUIWindow 
								this.CurrentProduct.Warranty.CurrentUIType = WarrantyWindow.StatusType.WaitLoading;
								// Shows the loading state while the query runs. DoEvents processes
								// pending messages so the window can paint before the blocking
								// network calls on this thread.
								this.UpdateStatusWindow(true);

								this.StatusWindow.Show();
								System.Windows.Forms.Application.DoEvents();

								//is internet there?
								if (ConnectivityCheck.isInternetConnected(Common.WarrantyCheckerRegKey))
								{
									if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
									{
										IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("internet connected", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
									}
									// followingOptin true makes the timing logic show error
									// screens and skip the second gating check, because the user
									// has just answered the dialog.
									ExitReson = this.QueryAndProcessTimingLogic(true);
								}
								else if (this.WaitForInternetAvailability())
								{
									// Reached only when WaitForInternetAvailability found a
									// connection within its 60-minute limit.
									if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
									{
										IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("internet connected", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
									}
									ExitReson = this.QueryAndProcessTimingLogic(true);
								}
								else
								{
									// If the session ended or the user closed the window while
									// waiting, the run ends without scheduling a retry.
									if (this.WindowsEnding)
									{
										return;
									}
									if (this.StatusWindow != null && !this.StatusWindow.IsLoaded)
									{
										return;
									}

									// Otherwise retry in one day and show the error screen.
									this.SetupInternetUnavailableTask(new TimeSpan(1, 0, 0, 0));
									ExitReson = "postpone";

									//show error message
									this.CurrentProduct.Warranty.CurrentUIType = WarrantyWindow.StatusType.ErrorMessage;
									this.UpdateStatusWindow(true);
									if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
									{
										IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("no internet", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
									}
								}

								dummyObj.Close();
								dummyObj = null;
							}
						}
						else
						{
							this.SetupInternetUnavailableTask(new TimeSpan(1, 0, 0));
							return;
						}
					}
					else
					{
						this.SetReminderAfterBOD(this.CurrentProduct.Warranty.DaysAfterBODFor1stReminder, null, "OptInTask");
						return;
					}
				}
			}
			catch (Exception exF)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in main loop: " + exF.Message + exF.StackTrace, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
			}

			// The try block may have ended by exception with ExitReson still empty. This check
			// terminates products that turned out to have a care pack while in warranty.
			if (ExitReson == string.Empty)
			{
				if (this.CurrentProduct.Warranty.carePackFound && !this.CurrentProduct.Warranty.IsProductInOOW())
				{
					ExitReson = "Care pack detected";
					this.TerminateWarrantyForProduct(ExitReson, this.CurrentProduct);
					return; 
				}
			}
			else
			{
				// A window that was closed (no longer loaded) is released, so that
				// Application_Startup's shutdown check and Application_Exit treat the run as
				// having no window.
				if (this.StatusWindow != null && !this.StatusWindow.IsLoaded)
				{
					this.StatusWindow = null;
				}
				if (ExitReson == "postpone")
				{
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Check has been postponed, exiting", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}
					return;
				}
				else
				{
					this.TerminateWarrantyForProduct(ExitReson, this.CurrentProduct);
				}
			}
		}
		#endregion

		#region Datetime methods

		/// <summary>
		/// Rebuilds the computer and its attached devices. Only a weekly R6 scan that is still
		/// allowed schedules anything. It re-registers the weekly scan and gives each eligible
		/// printer and monitor without a scheduled date its first task, at a time spaced from other
		/// products' tasks. Other scan modes only rebuild ComputerProductInst.
		/// </summary>
		void PerformDeviceScanAndScheduleTasks()
		{
			this.ComputerProductInst = new SydaRo.Models.ComputerProduct();

			if (this.ComputerProductInst.AttachedProducts == null)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("PerformDeviceScanAndScheduleTasks: No devices detected or error in detection", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
			}

			if (CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.WeeklyScanForR6 && Common.IsWeeklyScanAllowed())
			{
				// When R6 offers are killed, their tasks are removed and no device is scheduled.
				if (Common.KillR6Offers)
				{
					Common.RemoveR6Tasks();
					return;
				}

				if (Common.IsWeeklyScanAllowed())
				{
					this.RegisterWeeklyDeviceScan();
				}

				if (this.ComputerProductInst.AttachedProducts.Count > 0)
				{
					try
					{
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Checking attached products and scheduling task where appropriate", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.Indent);
						}

						// Keyed by serial number. Printers are collected, and therefore scheduled,
						// before monitors.
						Microsoft.VisualBasic.Collection legitimateProductsForOffer = new Microsoft.VisualBasic.Collection();

						//Printers/"PRN"
						AddGroupMatchingProductsToList(legitimateProductsForOffer, "PRN");

						//Monitors/"MON"
						AddGroupMatchingProductsToList(legitimateProductsForOffer, "MON");

						foreach (SydaRo.Models.AttachedDevice device in legitimateProductsForOffer)
						{
							DateTime nextTaskDate = this.GetNextLegitimateDateTimeForProduct(device);
							if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Next legitimate task date : " + nextTaskDate, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
							}

							// Each device task starts at the computed date with no delay.
							// Initialize runs only when registration succeeded, so a device whose
							// registration failed is left for a later scan.
							if (TaskCreator.RegisterTask(Common.WarrantyTaskName(device), Common.AppProductName + ": Initial task", Common.WarrantyTaskSwitch(device), new TimeSpan(0), nextTaskDate, false, false))
							{
								device.Initialize();
							}
						}

						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("End of legitimate products loop", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.Outdent);
						}
					}
					catch (Exception e)
					{
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in PerformDeviceScanAndScheduleTasks: " + e.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.Outdent);
						}
					}
				}
				else
				{
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("No eligible products found for scheduling tasks", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}
				}
			}
		}

		/// <summary>
		/// Adds to the collection each product of the given group that is eligible for offers, not
		/// terminated, and has no scheduled task yet (NextScheduledTaskDate with year 1). A product
		/// terminated only because its product line was ineligible is revived first if it has since
		/// become eligible, which lets it be added in the same pass.
		/// </summary>
		void AddGroupMatchingProductsToList(Microsoft.VisualBasic.Collection legitimateProductsForOffer, string group)
		{
			try
			{
				foreach (SydaRo.Models.GenericProductBase product in this.ComputerProductInst.AttachedProducts)
				{
					if (product.ProductLineGroup == group)
					{
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(product.ProductType + "(" + product.ProductName + ":" + product.SerialNumber + "): IsObsolete = " + product.IsObsolete.ToString() + "; IsTerminated = " + product.ToString() + "; CarepackLink = " + product.CarepackLink + "; CurrentScheduledTask = " + product.CurrentScheduledTask + "; warrantyInfo.IsCountryForR6() = " + SydaRo.Models.warrantyInfo.IsCountryForR6().ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}

						if (product.IsTerminated && product.TerminationReason.StartsWith("Product line not eligible") && product.IsEligbleForOffers())
						{
							product.ResetTermination();
						}

						if (product.IsEligbleForOffers())
						{
							if (product.NextScheduledTaskDate.Year == 1 && !product.IsTerminated)
							{
								// The serial is the collection key. Collection.Add throws on a
								// duplicate key, and the catch below then ends the pass for this
								// group.
								legitimateProductsForOffer.Add(product, product.SerialNumber);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in AddGroupMatchingProductsToList: " + e.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
			}
		}

		/// <summary>
		/// Adds fromProduct's next scheduled date to the list when it could clash with the date
		/// being planned for forProduct. Products without a schedule (year 1) are ignored. With no
		/// preferred date every schedule counts; otherwise only dates within forProduct's buffer
		/// days, in either direction, are added.
		/// </summary>
		private void AddToListIfNextScheduledDateIfWithinBuffer(ref System.Collections.SortedList sortedListOfDates, SydaRo.Models.GenericProductBase forProduct, DateTime preferredDate, SydaRo.Models.GenericProductBase fromProduct)
		{
			if (fromProduct.NextScheduledTaskDate.Year == 1)
			{
				return;
			}

			bool addToList = false;
			if (preferredDate.Year == 1)
			{
				addToList = true;
			}
			else
			{
				// The day difference is truncated toward zero before the comparison. Example with
				// a 7-day buffer: a date 7.9 days away gives 7 and is added, while 8.2 days gives
				// 8 and is not.
				long dayDiff = (long)(preferredDate - fromProduct.NextScheduledTaskDate).TotalDays;

				if (dayDiff < 0)
				{
					dayDiff = dayDiff * (-1);
				}
				if (dayDiff <= this.GetBufferDaysFor(forProduct))
				{
					addToList = true;
				}
			}

			if (addToList)
			{
				Common.AddToSortedListBasedOnDates(ref sortedListOfDates, fromProduct.NextScheduledTaskDate, fromProduct.NextScheduledTaskDate);
			}
		}

		/// <summary>
		/// Picks a start time for a product's task that stays at least the buffer (7 or 30 days)
		/// away from the scheduled tasks of the PC and every attached product. The default
		/// parameter (year 1) means no preference; then every known schedule is considered, and the
		/// earliest candidate is 30 minutes from now.
		/// </summary>
		private DateTime GetNextLegitimateDateTimeForProduct(SydaRo.Models.GenericProductBase product, DateTime preferredEarliestDate = new DateTime())
		{
			SortedList sl = new SortedList();
			int bufferDays = this.GetBufferDaysFor(product);

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("GetNextLegitimateDateTimeForProduct: getting nearest next scheduled date for any product", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			this.AddToListIfNextScheduledDateIfWithinBuffer(ref sl, product, preferredEarliestDate, this.ComputerProductInst);

			foreach (SydaRo.Models.GenericProductBase attached in this.ComputerProductInst.AttachedProducts)
			{
				this.AddToListIfNextScheduledDateIfWithinBuffer(ref sl, product, preferredEarliestDate, attached);
			}

			if (sl.Count > 0)
			{
				if (preferredEarliestDate.Year == 1)
				{
					preferredEarliestDate = DateTime.Now.Add(new TimeSpan(0, 30, 0));
				}

				int lastIndex = sl.Count - 1;

				// If even the earliest known date is a buffer or more after the candidate, the
				// candidate is free.
				TimeSpan ts = ((DateTime)sl.GetByIndex(0)) - preferredEarliestDate;
				if (ts.TotalDays >= bufferDays) //earlier is earliest, so return the preferred date
				{
					return preferredEarliestDate;
				}

				// If the candidate is a buffer or more after the latest known date, the result is
				// that latest date plus the buffer. Example: latest on day 20, candidate on day
				// 30, buffer 7 gives day 27.
				ts = preferredEarliestDate - ((DateTime)sl.GetByIndex(lastIndex));
				if (ts.TotalDays >= bufferDays) //preferred is the latest, so return next date after the last one
				{
					return (((DateTime)sl.GetByIndex(lastIndex)).Add(new TimeSpan(bufferDays, 0, 0, 0)));
				}

				DateTime refDate = preferredEarliestDate; //reference			   
				// Otherwise the dates are walked in ascending order. Each date less than a buffer
				// after the candidate pushes it past that date; earlier dates give negative gaps
				// and push too. Example: candidate day 10, buffer 7, dates on days 12 and 15. Day
				// 12 moves it to day 19, then day 15 (gap -4) moves it to day 22, which is
				// returned.
				foreach (DictionaryEntry entry in sl)
				{
					DateTime schDate = (DateTime)entry.Value;
					ts = schDate - refDate;
					if (ts.TotalDays < bufferDays)
					{
						refDate = schDate.Add(new TimeSpan(bufferDays, 0, 0, 0));
					}
				}
				return refDate;
			}
			else
			{
				// No clashes: use the preference, or 30 minutes from now if there is none.
				if (preferredEarliestDate.Year == 1)
				{
					return DateTime.Now.Add(new TimeSpan(0, 30, 0));
				}
				else
				{
					return preferredEarliestDate;
				}
			}
		}

		/// <summary>
		/// Tasks are spaced 7 days apart while the warranty end date is unknown (no Warranty, or
		/// year 1) or still in the future, and 30 days apart once it has passed.
		/// </summary>
		private int GetBufferDaysFor(SydaRo.Models.GenericProductBase product)
		{
			if (product.Warranty == null)
			{
				return 7;
			}
			else if (product.Warranty.overallWarrantyEndDate.Year == 1 || (DateTime.Now < product.Warranty.overallWarrantyEndDate))
			{
				return 7;
			}
			else
			{
				return 30;
			}
		}
		#endregion

		#region internal methods
		/// <summary>
		/// Polls the connection every 500 ms while the window shows the waiting state. It gives up
		/// after 60 minutes or when Common.yieldedDelay returns false. Whatever the outcome, the
		/// window is switched back to the loading state before the method returns whether a
		/// connection was found.
		/// </summary>
		private bool WaitForInternetAvailability()
		{
			bool isInternetAvailable = true;
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("In waitForInternetAvailability", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
			sw.Start();

			//show updateUIWindow waiting to connect to internet
			this.CurrentProduct.Warranty.CurrentUIType = WarrantyWindow.StatusType.WaitInternet;
			this.UpdateStatusWindow(true);

			// wait until the internet method is available               		
			while (!ConnectivityCheck.isInternetConnected(Common.WarrantyCheckerRegKey))
			{
				if (!Common.yieldedDelay(500))
				{
					isInternetAvailable = false;
					break;
				}
				if (sw.Elapsed.TotalMinutes >= 60)
				{
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Timed out after " + sw.Elapsed.TotalSeconds.ToString() + " seconds", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}
					isInternetAvailable = false;
					break;
				}
			}

			this.CurrentProduct.Warranty.CurrentUIType = WarrantyWindow.StatusType.WaitLoading;
			this.UpdateStatusWindow(true);

			sw.Stop();
			sw = null;

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Returning flag isInternetAvailable=" + isInternetAvailable.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}
			return isInternetAvailable;
		}

		/// <summary>
		/// Returns "postpone" after registering a later run when the moment is unsuitable: the HPSF
		/// process is running, or an application is in full-screen mode. With
		/// checkForFinalOfferPeriod, a running HPSF process does not postpone during the final
		/// reminder period. Returns an empty string when the run may proceed.
		/// </summary>
		private string CheckGatingConditions(bool checkForFinalOfferPeriod = false)
		{
			int hpsaCount = Process.GetProcessesByName("HPSF").Length;
			if (hpsaCount >= 1)
			{
				bool isTimeForClosingHPSA = true;
				if (checkForFinalOfferPeriod && this.CurrentProduct.Warranty != null && this.CurrentProduct.Warranty.IsFinalReminderPeriod())
				{
					isTimeForClosingHPSA = false;
				}

				if (isTimeForClosingHPSA)
				{
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("CurrentProduct.HPSAPostponeCount = " + this.CurrentProduct.HPSAPostponeCount.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}
					// The HPSF postponement is bounded. A count of 0 to 4 is raised to 1 to 5 and
					// the run waits 30 minutes; at 5 the count resets to 0 and the run proceeds.
					// So at most five postponements happen in a row.
					if (this.CurrentProduct.HPSAPostponeCount >= 5)
					{
						this.CurrentProduct.HPSAPostponeCount = 0;
					}
					else
					{
						this.CurrentProduct.HPSAPostponeCount = this.CurrentProduct.HPSAPostponeCount + 1;
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("CurrentProduct.HPSAPostponeCount after incrementing = " + this.CurrentProduct.HPSAPostponeCount.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}

						this.SetupHPSARunningTask();
						return "postpone";
					}
				}
			}

			// The full-screen check also runs after an HPSF postponement was skipped, and waits
			// one hour.
			if (FullScreenMode.CheckFullScreen())
			{
				this.SetupUserInFullScreenModeTask();
				return "postpone";
			}

			return string.Empty;
		}

		/// <summary>
		/// Applies gating, then shows the opt-in dialog modally and turns its result into a reason.
		/// The checkbox states are read after ShowDialog returns but before Close. Returns an empty
		/// string when the user accepted, and "postpone" after scheduling a later run otherwise.
		/// </summary>
		private string ExpireOnOptIn()
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("In expireOnOptIn", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			string ExitReson = this.CheckGatingConditions();
			if (ExitReson == string.Empty)
			{
				if (ConnectivityCheck.isInternetConnected(null))
				{
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("internet connected", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}

					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Showing optin dialog now", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}
					this.OptInDialog = new Optin();
					// The dialog is recorded as last shown (index 1, with time and version) before
					// it opens.
					this.SetLastDialog(1);
					this.CurrentWindow = this.OptInDialog;
					this.UpdateOptinWindow();
					this.MetricsObj.AddTracking(1);
					this.OptInDialog.ShowDialog();

					// Declining to send data postpones to a future campaign. Only when "always
					// use" is ticked and the dialog reports userCosing are both opt-in flags
					// stored; MainLogic then skips this dialog on later runs.
					if (this.OptInDialog.optDontSendData.IsChecked.Value)
					{
						SetFutureCampaignTask(this.CurrentProduct, "User opted out");
						ExitReson = "postpone";
					}
					else if (this.OptInDialog.chkAlwaysUse.IsChecked.Value && this.OptInDialog.userCosing)
					{
						Common.OptedIn = true;
						Common.R6OptedIn = true;
					}

					// When the dialog reports userCosing false, the run is postponed with "User
					// closed optIn window" (postpone code 4). If the "don't send" case above also
					// applied, this second SetFutureCampaignTask runs last, and its reason is the
					// one stored.
					if (this.OptInDialog.userCosing == false)
					{
						SetFutureCampaignTask(this.CurrentProduct, "User closed optIn window");
						ExitReson = "postpone";
						this.MetricsObj.AddTracking(48);
					}

					this.OptInDialog.Close();
					this.OptInDialog = null;
				}
				else
				{
					// Offline: retry in one hour and drop the status window created by MainLogic,
					// since nothing was shown.
					this.SetupInternetUnavailableTask(new TimeSpan(1, 0, 0));
					ExitReson = "postpone";
					this.StatusWindow = null;
				}
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("returning " + ExitReson + " from expireOnOptIn", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}
			return ExitReson;
		}
		#endregion

		#region UI Actions
		/// <summary>
		/// Shows the window prepared by SimulateUI or by the code above: 0 is the opt-in dialog and
		/// 1 the status window. Other values are ignored, and the target window must already exist.
		/// </summary>
		public void ShowWindow(int windowType)
		{
			switch (windowType)
			{
				case 0:
					this.OptInDialog.Show();
					break;
				case 1:
					this.StatusWindow.Show();
					break;
			}
		}

		/// <summary>
		/// Hides the opt-in or status window so it can be shown again, or, for 2, closes and
		/// releases the video player. Other values are ignored.
		/// </summary>
		public void CloseUI(int windowType)
		{
			switch (windowType)
			{
				case 0:
					this.OptInDialog.Hide();
					break;
				case 1:
					this.StatusWindow.Hide();
					break;
				case 2:
					if (this.VideoWindow != null)
					{
						this.VideoWindow.Close();
						this.VideoWindow = null;
					}
					break;
			}
		}
		#endregion

		#region internal logic
		/// <summary>
		/// Runs the entitlement query for CurrentProduct, applies error postponement and the timing
		/// rules, and shows the status window when everything allows. After opt-in in R6 countries,
		/// other devices are batched into the same query. followingOptin is true right after the
		/// opt-in dialog and false for scheduled runs, which suppress error screens and re-check
		/// gating. Returns "", "postpone", or a termination reason such as "ProductNumber not
		/// found" or "Care pack detected".
		/// </summary>
		private string QueryAndProcessTimingLogic(bool followingOptin)
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Entetred QueryAndProcessTimingLogic", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.Indent);
			}

			string ExitReason = string.Empty;

			// A missing product number is looked up once. If it is still empty, the error flag
			// makes the window show the error state, and the reason leads to termination code 25.
			if (this.CurrentProduct.ProductNumber == string.Empty)
			{
				this.CurrentProduct.PerformProductIDLookup();
			}

			if (this.CurrentProduct.ProductNumber == string.Empty)
			{
				ExitReason = "ProductNumber not found";
				this.ShowErrorStatus = true;
			}

			string serialNumberValues = string.Empty;
			// Other products join the same query only after opt-in in an R6 country. When the
			// current product is a device, the PC is also checked: with UseOSWSD its serial and
			// product number join the batch; otherwise the PC gets its own query and parse.
			if (SydaRo.Models.warrantyInfo.IsCountryForR6() && followingOptin) //i.e no need for optin if from task, as we had already checked for the need to include additionalESrequest at optin
			{
				if (this.CurrentProduct.IsAttachedProduct)
				{
					if (this.ComputerProductInst.Warranty != null && !this.ComputerProductInst.IsEntitlementAvailable)
					{
						if (this.ComputerProductInst.IsEligbleForOffers() == true && this.ComputerProductInst.IsTerminated == false)
						{
							this.ComputerProductInst.ESCount = this.ComputerProductInst.ESCount + 1;
							if (Common.UseOSWSD)
							{
								// The PC entry is the serial, then "_root " (or a single space for
								// a simulated SKU), then the product number.
								serialNumberValues = this.ComputerProductInst.SerialNumber + (this.ComputerProductInst.IsSimulatedSKU ? " " : "_root ") + this.ComputerProductInst.ProductNumber;
							}
							else if (this.CurrentProduct.Warranty.IsValidEntitlement == false || (int)this.CurrentProduct.Warranty.CurrentUIType < (int)WarrantyWindow.StatusType.ErrorMessage)
							{
								this.ComputerProductInst.Warranty.RunESQuery(string.Empty);
								this.ComputerProductInst.Warranty.parseEntitlement();
							}
						}
					}
				}

				foreach (SydaRo.Models.AttachedDevice device in this.ComputerProductInst.AttachedProducts)
				{
					if (device != this.CurrentProduct && device.IsEntitlementAvailable == false)
					{
						if (device.IsEligbleForOffers() == true && device.IsTerminated == false)
						{
							// Each other eligible, non-terminated device without entitlement adds
							// a line "serial product-number\r\n". A second line with the full
							// serial is added, and that device's ESCount rises, when all three
							// hold: full-serial mode is off, the full serial is longer than 10
							// characters, and it differs from the warranty serial.
							serialNumberValues = serialNumberValues + device.SerialNumberForWarranty + " " + device.ProductNumber + "\r\n";
							if (!Common.UseOSWSDFullSN && device.FullSerialNumber.Length > 10 && (!device.FullSerialNumber.Equals(device.SerialNumberForWarranty)))
							{
								device.ESCount = device.ESCount + 1;
								serialNumberValues = serialNumberValues + device.FullSerialNumber + " " + device.ProductNumber + "\r\n";
							}
						}
					}
				}
			}

			// No query is made from EOSDate on, nor when the entitlement is valid and the UI type
			// is at or beyond ErrorMessage in enum order. The call also needs something to query:
			// batched serials or a product number.
			if (!(DateTime.Today >= this.CurrentProduct.EOSDate) && (!this.CurrentProduct.Warranty.IsValidEntitlement || (int)this.CurrentProduct.Warranty.CurrentUIType < (int)WarrantyWindow.StatusType.ErrorMessage))
			{
				if (!(serialNumberValues == string.Empty && this.CurrentProduct.ProductNumber == string.Empty))
				{
					// The count rises before the call, so failed queries also count toward
					// MainLogic's limit of 30.
					this.CurrentProduct.ESCount = this.CurrentProduct.ESCount + 1;
					if (this.CurrentProduct.Warranty.RunESQuery(serialNumberValues))
					{
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("ES query success", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}

						//for R6 products run a query for the entitlement values
						if (Common.UseOSWSD)
						{
							// One response covers the PC and the other devices, so their
							// entitlements are parsed from it before the current product's.
							if (this.CurrentProduct.IsAttachedProduct && this.ComputerProductInst.Warranty != null)
							{
								this.ComputerProductInst.Warranty.parseEntitlement();
							}
						}

						if (serialNumberValues != string.Empty)
						{
							foreach (SydaRo.Models.AttachedDevice device in this.ComputerProductInst.AttachedProducts)
							{
								if (device != this.CurrentProduct && device.Warranty != null)
								{
									device.Warranty.parseEntitlement();
								}
							}
						}

						if (this.CurrentProduct.Warranty.parseEntitlement())
						{
							if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("xml parsed successfully", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
							}

							if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("warrantyInfo:\r\n" + this.CurrentProduct.Warranty.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
							}

							// Even after a successful parse, the reply state can still postpone or
							// schedule a recheck.
							ExitReason = this.PostponeOnWarrantyErrors(followingOptin);
							if (ExitReason != string.Empty)
							{
								this.ShowErrorStatus = true;
							}
						}
						else
						{
							this.ShowErrorStatus = true;
							// A parse failure and a failed query both force the recheck path, with
							// the error flag set.
							ExitReason = this.PostponeOnWarrantyErrors(followingOptin, true);
						}
					}

					else
					{
						this.ShowErrorStatus = true;
						ExitReason = this.PostponeOnWarrantyErrors(followingOptin, true);
					}

					if (this.ShowErrorStatus)
					{
						// Reported whenever the error flag is set, including when a missing
						// product number set it earlier.
						this.PostESFailureInfoToIISLog(this.CurrentProduct, followingOptin);
					}
				}
			}

			//following will be taken care in the UpdateStatusUI by setting showStatusNow to false, but we dont want to launch country chooser etc ehen there is a server error, so set this
			bool showStatusNow = true;

			// The timing rules are evaluated only when nothing has postponed or failed so far, and
			// they may clear showStatusNow.
			if (ExitReason == string.Empty)
			{
				ExitReason = this.ExpireOnTimingLogic(followingOptin, ref showStatusNow);
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("currentUIType=" + this.CurrentProduct.Warranty.CurrentUIType.ToString() + "; currentInWarrantyStatus=" + this.CurrentProduct.Warranty.CurrentInWarrantyStatus.ToString() + "; currentPostWarrantyStatus=" + this.CurrentProduct.Warranty.CurrentPostWarrantyStatus.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			// Scheduled runs stay silent for a product with a care pack while in warranty, and for
			// error screens. Right after opt-in the error screen is still shown.
			if ((followingOptin == false) && this.CurrentProduct.Warranty.carePackFound && !this.CurrentProduct.Warranty.IsProductInOOW())
			{
				showStatusNow = false;
			}

			if (this.ShowErrorStatus)
			{
				this.CurrentProduct.Warranty.CurrentUIType = WarrantyWindow.StatusType.ErrorMessage;
				if ((followingOptin == false))
				{
					showStatusNow = false;
				}
			}

			//postpone on final screen to avoid rush decisions from user
			if (showStatusNow)
			{
				// A scheduled run checks gating again just before showing, with the final-offer
				// exemption applied.
				if (followingOptin == false)
				{
					ExitReason = this.CheckGatingConditions(true);
					if (ExitReason != string.Empty)
					{
						showStatusNow = false;
					}
				}
				if (showStatusNow)
				{
					// A discount update can change the offer, so for PCs eligible for upgrade
					// offers the timing rules are evaluated again, and their result replaces
					// ExitReason.
					if (this.CurrentProduct.UpdateDiscountIfNeeded())
					{
						if (this.CurrentProduct.Warranty.IsPCForUpgradeOffers())
						{
							ExitReason = this.ExpireOnTimingLogic(followingOptin, ref showStatusNow);
						}
					}

					// A CLM error postpones by one day instead of showing the window.
					if (this.CurrentProduct.CLMError)
					{
						this.SetupCLMFailTask();
						ExitReason = "postpone";
						showStatusNow = false;
					}

					if (showStatusNow)
					{
						// UpdateStatusWindow has the final say and can refuse to show, for example
						// in an error state whose window is no longer loaded.
						showStatusNow = this.UpdateStatusWindow(followingOptin);
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("QueryAndProcessTimingLogic showStatusNow value: " + showStatusNow.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}
					}

					if (showStatusNow)
					{
						this.StatusWindow.Show();
						System.Windows.Forms.Application.DoEvents();
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("QueryAndProcessTimingLogic show status now", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}

						try
						{
							// Metrics are recorded only for states from InWarranty upward in enum
							// order. subinx is the in-warranty status value, or the post-warranty
							// status value plus 5. For example, post-warranty status 2 gives
							// subinx 7, recorded at ProductBaseMetricsIndex + 1 and as tracking
							// code 17.
							if (this.CurrentProduct.Warranty.CurrentUIType >= WarrantyWindow.StatusType.InWarranty)
							{
								int subinx = 0;

								if (this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.InWarranty || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.InWarrantyStatusOnly)
								{
									subinx = (int)this.CurrentProduct.Warranty.CurrentInWarrantyStatus;
								}
								else
								{
									subinx = ((int)this.CurrentProduct.Warranty.CurrentPostWarrantyStatus) + 5;
								}

								if (this.MetricsObj != null)
								{
									this.MetricsObj.AddDiagnosticInfo(this.CurrentProduct.ProductBaseMetricsIndex, (int)this.CurrentProduct.Warranty.CurrentUIType);
									// UI types beyond OOWStatusOnly in enum order map onto two
									// shared codes, 8 or 9, depending on whether they are full or
									// status-only variants. The other types use their enum value
									// plus 1.
									if ((int)this.CurrentProduct.Warranty.CurrentUIType > (int)WarrantyWindow.StatusType.OOWStatusOnly)
									{
										if (this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.SecondCP || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.OutOfWarranty)
										{
											this.MetricsObj.AddTracking(8);
										}
										else if (this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.SecondCPStatusOnly || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.OOWStatusOnly)
										{
											this.MetricsObj.AddTracking(9);
										}
									}
									else
										this.MetricsObj.AddTracking((int)this.CurrentProduct.Warranty.CurrentUIType + 1);

									this.MetricsObj.AddDiagnosticInfo(this.CurrentProduct.ProductBaseMetricsIndex + 1, subinx);
									this.MetricsObj.AddTracking(10 + subinx);
								}
							}
						}
						catch (Exception e)
						{
							if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in queryAndProcessTimingLogic posting metrics : " + e.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
							}
						}
					}
				}
			}

			// A care pack while in warranty overrides any earlier reason, so MainLogic terminates
			// the product with "Care pack detected".
			if (this.CurrentProduct.Warranty.carePackFound && !this.CurrentProduct.Warranty.IsProductInOOW())
			{
				ExitReason = "Care pack detected";
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exiting QueryAndProcessTimingLogic returning:" + ExitReason, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.Outdent);
			}

			return ExitReason;
		}

		/// <summary>
		/// Maps the product's warranty state to the next reminder or postponement and decides
		/// whether the window may show now. Only PCs, and attached devices in R6 countries, are
		/// handled; for other products nothing changes. Exceptions are logged, and the reason
		/// computed so far is returned.
		/// </summary>
		private string ExpireOnTimingLogic(bool followingOptin, ref bool showStatusNow)
		{
			string ExitReson = string.Empty;

			// An exception below leaves ExitReson and showStatusNow at whatever values they had
			// reached.
			try
			{
				//sets the period value some times
				this.CurrentProduct.Warranty.SetWarrantyPeriodStates();
				// After opt-in in R6 countries, the PC and the other devices had their
				// entitlements parsed from the same query, so their period states are refreshed
				// too.
				if (SydaRo.Models.warrantyInfo.IsCountryForR6() && followingOptin)
				{
					if (this.CurrentProduct.IsAttachedProduct && this.ComputerProductInst.Warranty != null)
					{
						this.ComputerProductInst.Warranty.SetWarrantyPeriodStates();
					}
					foreach (SydaRo.Models.AttachedDevice device in this.ComputerProductInst.AttachedProducts)
					{
						if (device != this.CurrentProduct && device.Warranty != null)
						{
							device.Warranty.SetWarrantyPeriodStates();
						}
					}
				}

				if ((this.CurrentProduct.IsPCProduct || (this.CurrentProduct.IsAttachedProduct && SydaRo.Models.warrantyInfo.IsCountryForR6())))
				{
					if (SydaRo.Models.warrantyInfo.IsValidCountryForOffers(""))
					{
						// In warranty at Day2AfterBOD, a scheduled run stays hidden and schedules
						// the first reminder after the warranty start. After opt-in, showStatusNow
						// is left as it is.
						if (this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.InWarranty && this.CurrentProduct.Warranty.CurrentInWarrantyStatus == SydaRo.Models.warrantyInfo.InWarrantyStatus.Day2AfterBOD)
						{
							if (!followingOptin)
							{
								showStatusNow = false;
								this.SetReminderAfterBOD(this.CurrentProduct.Warranty.DaysAfterBODFor1stReminder);
							}
						}
						else
						{
							string postponeReason = "Unknown";
							switch (this.CurrentProduct.Warranty.CurrentUIType)
							{
								case WarrantyWindow.StatusType.InWarrantyStatusOnly:
									// 45 days before the end date, the next run is set for the end
									// date. For scheduled runs, or products without entitlement,
									// the window is dropped and WindowsEnding is set.
									// WindowsEnding also makes Application_Exit skip the reminder
									// count and the backup-task removal.
									if (this.CurrentProduct.Warranty.CurrentInWarrantyStatus == SydaRo.Models.warrantyInfo.InWarrantyStatus.Day45BeforeED)
									{
										this.SetReminderOnExpiry(this.CurrentProduct, false);

										if ((followingOptin == false) || (this.CurrentProduct.IsEntitlementAvailable == false))
										{
											showStatusNow = false;
											this.WindowsEnding = true; //to ensure that we are not launching the HPSA callback
											this.StatusWindow = null;
											break;
										}
									}
									else if (this.CurrentProduct.Warranty.IsInwarrantyOnlyCountry())
									{
										// Countries with in-warranty offers only postpone here.
										// Post-warranty-only countries get a reminder 45 days
										// before the end date, excluded countries postpone, and
										// all others get a reminder on the end date. Scheduled
										// runs stay hidden in the reminder cases.
										postponeReason = "Too close to expiry";
										ExitReson = "postpone";
									}
									else if (this.CurrentProduct.Warranty.IsPostWarrantyOnlyCountry())
									{
										this.SetReminderBeforeExpiry(45, this.CurrentProduct);
										if (!followingOptin)
										{
											showStatusNow = false;
										}
									}
									else if (this.CurrentProduct.Warranty.IsInwarrantyExcludedCountry())
									{
										postponeReason = "No Iw offer available";
										ExitReson = "postpone";
									}
									else
									{
										this.SetReminderOnExpiry(this.CurrentProduct, false);
										if (!followingOptin)
										{
											showStatusNow = false;
										}
									}
									break;
								case WarrantyWindow.StatusType.PostWarrantyStatusOnly:
								case WarrantyWindow.StatusType.SecondCP:
								case WarrantyWindow.StatusType.OutOfWarranty:
								case WarrantyWindow.StatusType.SecondCPStatusOnly:
								case WarrantyWindow.StatusType.OOWStatusOnly:

									// Out-of-warranty products are postponed only when outside the
									// discount period. Every other state in this group is
									// postponed, with reason "past expiry" for excluded countries,
									// "Past grace period" when any of the three status fields is
									// past its grace period, and "Unknown" otherwise.
									if (this.CurrentProduct.Warranty.IsProductInOOW())
									{
										//OOW in products lines with just 30d grace period, but no extension offer
										if (!this.CurrentProduct.Warranty.WithinDiscountPeriod())
										{
											ExitReson = "postpone"; //campaign expired
											postponeReason = "Campaign expired";
										}

									}
									else
									{
										ExitReson = "postpone";
										if (this.CurrentProduct.Warranty.IsPostwarrantyExcludedCountry())
										{
											postponeReason = "past expiry";
										}
										else if (this.CurrentProduct.Warranty.CurrentPostWarrantyStatus == SydaRo.Models.warrantyInfo.PostWarrantyStatus.AfterGracePeriod
											   || this.CurrentProduct.Warranty.CurrentSecondCPtatus == SydaRo.Models.warrantyInfo.SecondCPStatus.AfterGracePeriod
											   || this.CurrentProduct.Warranty.CurrentOOWStatus == SydaRo.Models.warrantyInfo.OOWWStatus.AfterGracePeriod)
										{
											postponeReason = "Past grace period";
										}
									}

									break;
							}

							// Every postponement in this method schedules the future campaign with
							// the reason chosen above.
							if (ExitReson == "postpone")
							{
								this.SetFutureCampaignTask(this.CurrentProduct, postponeReason);
							}
						}
					}
					else
					{
						// An invalid country returns "Country: <code>", which callers pass to
						// TerminateWarrantyForProduct, giving code 5.
						ExitReson = "Country: " + SydaRo.Models.SystemInfo.CountryCode;
					}
				}

				// Any reason hides the window on scheduled runs; after opt-in the caller still
				// decides.
				if (ExitReson != string.Empty && !followingOptin)
				{
					showStatusNow = false;
				}
			}
			catch (Exception e)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in ExpireOnTimingLogic: " + e.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
			}
			return ExitReson;
		}

		/// <summary>
		/// Ensures the weekly device scan task exists. If it is already flagged enabled, only
		/// TaskCreator.FixDeviceScanBug runs. Otherwise a task running "/DeviceScanR6" is
		/// registered with a 7-day TimeSpan, and the enabled flag and task label are stored only if
		/// registration succeeded.
		/// </summary>
		private void RegisterWeeklyDeviceScan()
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Entered RegisterWeeklyDeviceScan", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.Indent);
			}

			if (Common.IsWeeklyScanEnabled)
			{
				TaskCreator.FixDeviceScanBug();
			}
			else
			{

				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Scheduling weekly scan", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				if (TaskCreator.RegisterTask("WarrantyChecker_DeviceScan", Common.AppProductName + ": Weekly device scan", "/DeviceScanR6", new TimeSpan(7, 0, 0, 0), DateTime.MinValue, true, false))
				{
					Common.CurrentDeviceScanTask = "WeeklyDeviceScan";
					Common.IsWeeklyScanEnabled = true;
				}
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exiting RegisterWeeklyDeviceScan", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.Outdent);
			}
		}

		/// <summary>
		/// Records which dialog was last shown; callers use 1 for opt-in, 2 for status only, 3 for
		/// offers and 10 for errors. Index 0 updates the index and version but keeps the old date.
		/// </summary>
		private void SetLastDialog(int dialogIndex)
		{
			this.CurrentProduct.LastDialog = dialogIndex;
			if (dialogIndex != 0)
			{
				this.CurrentProduct.LastDialogDate = DateTime.Now;
			}
			this.CurrentProduct.LastDialogVersion = Common.Version;
		}

		/// <summary>
		/// Schedules a run daysFromBOD days after the warranty start, at the current time of day.
		/// Example: with a start stored at midnight, 30 days and a current time of 14:20, the run
		/// is 30 days after the start at 14:20. Attached devices are then moved away from other
		/// products' tasks. Without a task name, the name becomes "Reminder&lt;n&gt;AfterBODTask",
		/// such as "Reminder30AfterBODTask".
		/// </summary>
		private void SetReminderAfterBOD(int daysFromBOD, SydaRo.Models.GenericProductBase productToSchedule = null, string taskName = "")
		{
			if (productToSchedule == null)
			{
				productToSchedule = this.CurrentProduct;
			}

			DateTime firstTriggerdateAfterBOD = productToSchedule.Warranty.WarrantyStartDate.AddDays(daysFromBOD);

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("SetReminderAfterBOD: firstTriggerdateAfterBOD after adding " + daysFromBOD.ToString() + " to BOD of " + productToSchedule.Warranty.WarrantyStartDate.ToString() + " is " + firstTriggerdateAfterBOD.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			//add the user architected time of day
			firstTriggerdateAfterBOD = firstTriggerdateAfterBOD.Add(DateTime.Now.TimeOfDay);

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("SetReminderAfterBOD: firstTriggerdateAfterBOD after adding time fraction of " + DateTime.Now.TimeOfDay.ToString() + " is " + firstTriggerdateAfterBOD.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			if (productToSchedule.IsAttachedProduct)
			{
				firstTriggerdateAfterBOD = this.GetNextLegitimateDateTimeForProduct(productToSchedule, firstTriggerdateAfterBOD);
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Setting up reminder task " + productToSchedule.Warranty.DaysAfterBODFor1stReminder.ToString() + " days from WSD to trigger on " + firstTriggerdateAfterBOD, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			if (taskName == string.Empty)
			{
				taskName = "Reminder" + daysFromBOD.ToString() + "AfterBODTask";
			}

			// CurrentScheduledTask is updated only when the task was actually registered.
			if (TaskCreator.RegisterTask(Common.WarrantyTaskName(productToSchedule), Common.AppProductName + ": " + taskName, Common.WarrantyTaskSwitch(productToSchedule), new TimeSpan(0), firstTriggerdateAfterBOD, false, false))
			{
				productToSchedule.CurrentScheduledTask = taskName;
			}
		}

		/// <summary>
		/// Schedules a run daysFromToday days from now. The last RegisterTask argument is true only
		/// for a post-warranty product whose new date is at least
		/// LastReminderStartDayAfterExpiryForPW days from the end date.
		/// </summary>
		private void SetNextReminder(int daysFromToday, SydaRo.Models.GenericProductBase productToSchedule)
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(SydaRo.Models.SystemInfo.CountryCode + " - scheduling checker for today+" + daysFromToday.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			DateTime next1Date = DateTime.Now.AddDays(daysFromToday);

			bool postBack = false;
			if (productToSchedule.Warranty.CurrentUIType == WarrantyWindow.StatusType.PostWarranty && productToSchedule.Warranty.GetDaysFromExpiryDate(next1Date) >= productToSchedule.Warranty.LastReminderStartDayAfterExpiryForPW)
			{
				postBack = true;
			}

			if (TaskCreator.RegisterTask(Common.WarrantyTaskName(productToSchedule), Common.AppProductName + ": Reminder task", Common.WarrantyTaskSwitch(productToSchedule), new TimeSpan(0), next1Date, false, postBack))
			{
				productToSchedule.CurrentScheduledTask = "Reminder" + daysFromToday.ToString() + "Task";
			}
		}

		/// <summary>
		/// Schedules a run daysBeforeExpiry days before the warranty end date, at the current time
		/// of day. Example: 60 days before an end date on day 365 gives day 305.
		/// </summary>
		private void SetReminderBeforeExpiry(int daysBeforeExpiry, SydaRo.Models.GenericProductBase productToSchedule)
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(SydaRo.Models.SystemInfo.CountryCode + " - scheduling checker for ED-" + daysBeforeExpiry.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			DateTime next1Date = productToSchedule.Warranty.overallWarrantyEndDate.AddDays(daysBeforeExpiry * -1);

			//copy the time portion from the current time so that the time portion set by the user on the first occurrence carries over to the 2nd one. at first occurrence the time set by the user doesnt work because WSD doesnt have the time portion set by user.
			next1Date = next1Date.Add(DateTime.Now.TimeOfDay);

			bool postBack = false;
			if (daysBeforeExpiry == 30) //autopostback enabled only on 30th day
			{
				postBack = true;
			}

			if (TaskCreator.RegisterTask(Common.WarrantyTaskName(productToSchedule), Common.AppProductName + ": Reminder task", Common.WarrantyTaskSwitch(productToSchedule), new TimeSpan(0), next1Date, false, postBack))
			{
				productToSchedule.CurrentScheduledTask = "Reminder" + daysBeforeExpiry.ToString() + "BeforeEDTask";
			}
		}

		/// <summary>
		/// Schedules a run on the warranty end date at the current time of day. Only automatic
		/// reminders for attached devices are spaced from other products' tasks; a reminder the
		/// user asked for keeps the exact date.
		/// </summary>
		private void SetReminderOnExpiry(SydaRo.Models.GenericProductBase productToSchedule, bool isUserInitiated)
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(SydaRo.Models.SystemInfo.CountryCode + " - scheduling checker for ED", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			DateTime next1Date = productToSchedule.Warranty.overallWarrantyEndDate;

			//copy the time portion from the current time so that the time portion set by the user on the first occurrence carries over to the 2nd one. at first occurrence the time set by the user doesnt work because WSD doesnt have the time portion set by user.
			next1Date = next1Date.Add(DateTime.Now.TimeOfDay);

			if (!isUserInitiated && productToSchedule.IsAttachedProduct)
			{
				next1Date = this.GetNextLegitimateDateTimeForProduct(productToSchedule, next1Date);
			}

			if (TaskCreator.RegisterTask(Common.WarrantyTaskName(productToSchedule), Common.AppProductName + ": 1st Reminder task upon expiry", Common.WarrantyTaskSwitch(productToSchedule), new TimeSpan(0), next1Date, false, false))
			{
				productToSchedule.CurrentScheduledTask = "ReminderOnExpiryTask";
			}
		}

		/// <summary>
		/// Schedules the next campaign check at least 30 days ahead, or later when the warranty
		/// state gives a later date, and records the reason. Example for a post-warranty product
		/// that ended 10 days ago: with 90 eligibility days, end+90 is 80 days away and is used.
		/// With 30 eligibility days, end+30 is only 20 days away, so 30 days from now is kept.
		/// </summary>
		internal void SetFutureCampaignTask(SydaRo.Models.GenericProductBase productToSchedule, string postponeReason)
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Scheduling checker for future campaign", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			DateTime nextScheduleDate;

			//default 30 Days minimum and the guarrenteed to be called after new warranty iteration
			nextScheduleDate = DateTime.Now.Add(new TimeSpan(30, 0, 0, 0));

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("nextScheduleDate after adding 30 days to now is " + nextScheduleDate, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			// Error, loading and unknown states carry no usable state, so the type stored in
			// BackupWarrantyType is used instead.
			WarrantyWindow.StatusType warrantyTypeToScheduleBasedOn = productToSchedule.Warranty.CurrentUIType;
			if (warrantyTypeToScheduleBasedOn == WarrantyWindow.StatusType.ErrorMessage || warrantyTypeToScheduleBasedOn == WarrantyWindow.StatusType.WaitLoading || (int)warrantyTypeToScheduleBasedOn == (int)WarrantyWindow.StatusType.Unknown)
			{
				warrantyTypeToScheduleBasedOn = productToSchedule.Warranty.BackupWarrantyType; //backupWarrantyType would have been Unknown or ErrorMessage (rare & unrealistic cases) in both of which cases we would anyway not change nextScheduleDate variable in the switch statement below and hence it would remain 30d from now
			}

			switch (warrantyTypeToScheduleBasedOn)
			{
				case WarrantyWindow.StatusType.InWarrantyStatusOnly:
				case WarrantyWindow.StatusType.InWarranty:
					// In warranty: the end date, when it is more than 30 days away. The current
					// hour, minute and second are added, so the time is truncated to whole
					// seconds.
					if (productToSchedule.Warranty.overallWarrantyEndDate > nextScheduleDate)
					{
						nextScheduleDate = productToSchedule.Warranty.overallWarrantyEndDate.Add(new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("current state is IW, so scheduling future task to trigger on ED : " + nextScheduleDate, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}
					}
					break;
				case WarrantyWindow.StatusType.PostWarrantyStatusOnly:
				case WarrantyWindow.StatusType.PostWarranty:
					// After expiry, a post-warranty product waits until the end date plus
					// EligibilityPeriodDaysAfterExpiryForPW, taken only if that is later than the
					// 30 day floor.
					if (System.DateTime.Now > productToSchedule.Warranty.overallWarrantyEndDate)
					{
						// The eligibility days and the time of day go into one TimeSpan added to
						// the end date.
						DateTime tempDate = productToSchedule.Warranty.overallWarrantyEndDate.Add(new TimeSpan(productToSchedule.Warranty.EligibilityPeriodDaysAfterExpiryForPW, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
						if (tempDate > nextScheduleDate)
						{
							nextScheduleDate = tempDate;
						}
					}
					else if (productToSchedule.Warranty.overallWarrantyEndDate > nextScheduleDate)
					{
						nextScheduleDate = productToSchedule.Warranty.overallWarrantyEndDate.Add(new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("current state is PW, but still wihin ED, so scheduling future task to trigger on ED : " + nextScheduleDate, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}
					}
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("current state is PW, so scheduling future task to trigger after pw period of " + productToSchedule.Warranty.EligibilityPeriodDaysAfterExpiryForPW.ToString() + " days: " + nextScheduleDate, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}
					break;
				case WarrantyWindow.StatusType.SecondCP:
				case WarrantyWindow.StatusType.SecondCPStatusOnly:
					// Only printers eligible for post-warranty offers move to EOSDate; other
					// products keep the 30-day default.
					if (productToSchedule.Warranty.IsPrinterForPostWarranty())
					{
						//OOW offer is available uptil EOS; hence scheduling an UpGrade attempt in case OOW ended before EOS but still within an OOW offer for upgrade, no need to check for isCountryWithValidOffersForUpgrade since IsPrinterForPostWarranty would have returned false already
						DateTime tempDate = productToSchedule.EOSDate.Add(new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));

						if (tempDate > nextScheduleDate)
						{
							nextScheduleDate = tempDate;
						}

						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("current state is SecondCP, so scheduling future task to EOS date or 30d from today: " + nextScheduleDate, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}
					}
					break;
				case WarrantyWindow.StatusType.OutOfWarranty:
				case WarrantyWindow.StatusType.OOWStatusOnly:
					// Out of warranty, products with printer or PC upgrade offers wait until the
					// end date plus the OOW eligibility days, if that is later than the default.
					if (productToSchedule.Warranty.IsPrinterForPostWarranty() || productToSchedule.Warranty.IsPrinterForHwUpgrade() || productToSchedule.Warranty.IsPCForUpgradeOffers())
					{
						DateTime tempDate = productToSchedule.Warranty.overallWarrantyEndDate.Add(new TimeSpan(productToSchedule.Warranty.EligibilityPeriodDaysAfterExpiryForOOW, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));

						if (tempDate > nextScheduleDate)
						{
							nextScheduleDate = tempDate;
						}
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("current state is OOW, so scheduling future task to trigger after Eligibility period of " + productToSchedule.Warranty.EligibilityPeriodDaysAfterExpiryForOOW.ToString() + " days: " + nextScheduleDate, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}
					}
					break;
			}

			// The reason, a timestamp string and a numeric PostponeCode are stored only after the
			// task was registered. Only reasons that exactly match a case get a code; other
			// reasons leave PostponeCode at its previous value. PostMetrics reports the code.
			if (TaskCreator.RegisterTask(Common.WarrantyTaskName(productToSchedule), Common.AppProductName + ": Future campaign task", Common.WarrantyTaskSwitch(productToSchedule), new TimeSpan(0), nextScheduleDate, false, false))
			{
				productToSchedule.CurrentScheduledTask = "FutureCampaignTask";
				productToSchedule.PostponeReason = postponeReason;
				productToSchedule.PostponeDate = System.DateTime.Now.ToString();
				switch (postponeReason)
				{
					case "User chose no thanks":
						productToSchedule.PostponeCode = 1;
						break;
					case "User hit Alt+F4":
						productToSchedule.PostponeCode = 2;
						break;
					case "User opted out":
						productToSchedule.PostponeCode = 3;
						break;
					case "User closed optIn window":
						productToSchedule.PostponeCode = 4;
						break;
					case "Product Obsolete":
						productToSchedule.PostponeCode = 5;
						break;
					case "No carepack link found":
						productToSchedule.PostponeCode = 6;
						break;
					case "Campaign: SecondCP":
						productToSchedule.PostponeCode = 7;
						break;
					case "Campaign: OutOfWarranty":
						productToSchedule.PostponeCode = 8;
						break;
					case "Too close to expiry":
						productToSchedule.PostponeCode = 9;
						break;
					case "No offer within 60d from expiry":
						productToSchedule.PostponeCode = 10;
						break;
					case "Past expiry":
						productToSchedule.PostponeCode = 11;
						break;
					case "Past grace period":
						productToSchedule.PostponeCode = 12;
						break;
					case "Carepack disabled":
						productToSchedule.PostponeCode = 13;
						break;
					case "Campaign expired":
						productToSchedule.PostponeCode = 14;
						break;
					case "Region code mismatch":
						productToSchedule.PostponeCode = 15;
						break;
					case "Care pack detected":
						productToSchedule.PostponeCode = 16;
						break;
					case "PC Care pack detected":
						productToSchedule.PostponeCode = 17;
						break;
				}
			}
		}
		#endregion

		#region UI handling
		/// <summary>
		/// Handles "remind me later". It hides the window first, then schedules from the window's
		/// choices. With no choices, an error screen that offered a retry schedules a future
		/// campaign and resets RecheckCount, so PostponeOnWarrantyErrors can retry again. Any other
		/// state without choices returns without scheduling.
		/// </summary>
		public void HandleRemindMeLater()
		{
			try
			{
				this.StatusWindow.Hide();
				System.Windows.Forms.Application.DoEvents();
				if (Common.AppInstance.MetricsObj != null)
				{
					Common.AppInstance.MetricsObj.AddTracking(58);
				}

				if (this.StatusWindow.cboChoices == null || this.StatusWindow.cboChoices.Count <= 0)
				{
					if (this.CurrentProduct.Warranty == null || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.ErrorMessage)
					{
						if (this.ShowRetryTomorrow)
						{
							this.SetFutureCampaignTask(this.CurrentProduct, "User click remind later");
							this.CurrentProduct.RecheckCount = 0; //allow rechecks again
							return;
						}
					}
					else
					{
						return;
					}
				}

				// The first choice starting with "RemindMe", or equal to NoThanksDontRemindMe
				// ignoring case, wins. With an empty list, the default NoThanksDontRemindMe
				// remains.
				SydaRo.Models.warrantyInfo.UserOptions userChoice = SydaRo.Models.warrantyInfo.UserOptions.NoThanksDontRemindMe;
				for (int i = 0; i <= this.StatusWindow.cboChoices.Count - 1; i++)
				{
					string choiceText = this.StatusWindow.cboChoices[i].ToString();
					if (choiceText.StartsWith("RemindMe"))
					{
						userChoice = this.StatusWindow.cboChoices[i];
						break;
					}
					else if (string.Compare(choiceText, SydaRo.Models.warrantyInfo.UserOptions.NoThanksDontRemindMe.ToString(), true) == 0)
					{
						userChoice = this.StatusWindow.cboChoices[i];
						break;
					}
				}

				// Closing the window is not treated as discarding the printer, so that choice
				// becomes a plain no-thanks.
				if (userChoice == SydaRo.Models.warrantyInfo.UserOptions.INoLongerUseThisPrinter)
				{
					userChoice = SydaRo.Models.warrantyInfo.UserOptions.NoThanksDontRemindMe;
				}

				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("User choice after click remind me later: " + userChoice.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				this.SetUserReminder(userChoice, this.CurrentProduct);
			}
			catch (Exception e)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in HandleClose: " + e.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
			}
		}
		/// <summary>
		/// valid for Status window close - from close button as well as alt + F4
		/// </summary>
		public void HandleClose(bool clickExitButton = true)
		{
			// Works like HandleRemindMeLater, with three differences. It records how the window
			// was closed (LastAction 0 for the exit button, 1 otherwise) and uses tracking 61 or
			// 57. It matches any choice starting with "Remind". And it records the retry case as
			// "User hit Alt+F4" (postpone code 2), however the window was closed.
			try
			{
				if (Common.PCRegKey != null)
				{
					Common.PCRegKey.SetValue("LastAction", clickExitButton ? 0 : 1, Microsoft.Win32.RegistryValueKind.DWord);
				}

				this.StatusWindow.Hide();
				System.Windows.Forms.Application.DoEvents();
				if (Common.AppInstance.MetricsObj != null)
				{
					Common.AppInstance.MetricsObj.AddTracking(clickExitButton ? 61 : 57);
				}

				if (this.StatusWindow.cboChoices == null || this.StatusWindow.cboChoices.Count <= 0)
				{
					if (this.CurrentProduct.Warranty == null || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.ErrorMessage)
					{
						if (this.ShowRetryTomorrow)
						{
							this.SetFutureCampaignTask(this.CurrentProduct, "User hit Alt+F4");
							this.CurrentProduct.RecheckCount = 0; //allow rechecks again
							return;
						}
					}
					else
					{
						return;
					}
				}

				SydaRo.Models.warrantyInfo.UserOptions userChoice = SydaRo.Models.warrantyInfo.UserOptions.NoThanksDontRemindMe;
				for (int i = 0; i <= this.StatusWindow.cboChoices.Count - 1; i++)
				{
					string choiceText = this.StatusWindow.cboChoices[i].ToString();
					if (choiceText.StartsWith("Remind"))
					{
						userChoice = this.StatusWindow.cboChoices[i];
						break;
					}
					else if (string.Compare(choiceText, SydaRo.Models.warrantyInfo.UserOptions.NoThanksDontRemindMe.ToString(), true) == 0)
					{
						userChoice = this.StatusWindow.cboChoices[i];
						break;
					}
				}

				if (userChoice == SydaRo.Models.warrantyInfo.UserOptions.INoLongerUseThisPrinter)
				{
					userChoice = SydaRo.Models.warrantyInfo.UserOptions.NoThanksDontRemindMe;
				}

				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("User choice after click exit button: " + userChoice.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				this.SetUserReminder(userChoice, this.CurrentProduct);
			}
			catch (Exception e)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in HandleClose: " + e.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
			}
		}

		/// <summary>
		/// Applies a reminder choice. "No longer use this printer" terminates the product. Any
		/// other choice first revives a terminated product and marks it with resurrection code
		/// "Usr", which LaunchWarrantyExtensionURL appends to its context. No-thanks schedules a
		/// future campaign. The reminder choices map to 10 or 30 days from today, 90 or 60 days
		/// before the end date, or the end date itself as a user-requested reminder.
		/// </summary>
		public void SetUserReminder(SydaRo.Models.warrantyInfo.UserOptions userChoice, SydaRo.Models.GenericProductBase productToSchedule)
		{
			if (userChoice == SydaRo.Models.warrantyInfo.UserOptions.INoLongerUseThisPrinter)
			{
				this.TerminateWarrantyForProduct("User discarded printer", productToSchedule);
			}
			else
			{
				if (productToSchedule.IsTerminated)
				{
					this.ResetTermination(productToSchedule);
					productToSchedule.ResurrectionCode = "Usr";
				}

				if (userChoice == SydaRo.Models.warrantyInfo.UserOptions.NoThanksDontRemindMe)
				{
					this.SetFutureCampaignTask(this.CurrentProduct, "User chose no thanks");
					return;
				}

				switch (userChoice)
				{
					case SydaRo.Models.warrantyInfo.UserOptions.RemindMeIn10:
						this.SetNextReminder(10, productToSchedule);
						break;
					case SydaRo.Models.warrantyInfo.UserOptions.RemindMeIn30:
						this.SetNextReminder(30, productToSchedule);
						break;
					case SydaRo.Models.warrantyInfo.UserOptions.RemindMe90BeforeED:
						this.SetReminderBeforeExpiry(90, productToSchedule);
						break;
					case SydaRo.Models.warrantyInfo.UserOptions.RemindMeCloserToED:
						this.SetReminderBeforeExpiry(60, productToSchedule);
						break;
					case SydaRo.Models.warrantyInfo.UserOptions.RemindMeAfterED:
						this.SetReminderOnExpiry(productToSchedule, true);
						break;
				}

				// Set on every path that reaches here, including choices the switch does not list.
				productToSchedule.IsUserScheduledReminder = true;
			}
		}

		/// <summary>
		/// Handles a button on the status window. UpgradeOrExtend opens the offer page and leaves
		/// the window open. Every other choice hides the window, records tracking code 30 plus the
		/// choice's value, terminates or postpones, stores LastAction 2, and closes the window
		/// marked as closed by the user. In sample-UI mode only the offer page is opened.
		/// </summary>
		public void HandleUserOptions(SydaRo.Models.warrantyInfo.UserOptions userChoice)
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("User chose: " + userChoice.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			if (Common.IsSimulatedForSampleUI)
			{
				if (userChoice == SydaRo.Models.warrantyInfo.UserOptions.UpgradeOrExtend)
				{
					this.LaunchWarrantyExtensionURL(2);
				}
				return;
			}

			if (userChoice != SydaRo.Models.warrantyInfo.UserOptions.UpgradeOrExtend)
			{
				this.StatusWindow.Hide();
			}
			System.Windows.Forms.Application.DoEvents();
			switch (userChoice)
			{
				case SydaRo.Models.warrantyInfo.UserOptions.UpgradeOrExtend:
					if (this.MetricsObj != null)
					{
						this.MetricsObj.AddTracking(51);
					}
					this.LaunchWarrantyExtensionURL(2);
					return;
				case SydaRo.Models.warrantyInfo.UserOptions.INoLongerUseThisPrinter:
					if (this.MetricsObj != null)
					{
						this.MetricsObj.AddTracking(30 + ((int)userChoice));
					}

					this.TerminateWarrantyForProduct("User discarded printer", this.CurrentProduct);

					break;
				default:
					if (this.MetricsObj != null)
					{
						this.MetricsObj.AddTracking(30 + ((int)userChoice));
					}

					this.SetFutureCampaignTask(this.CurrentProduct, "User chose no thanks");
					break;
			}

			if (Common.PCRegKey != null)
			{
				Common.PCRegKey.SetValue("LastAction", 2, Microsoft.Win32.RegistryValueKind.DWord);
			}
			this.StatusWindow.UserClosingFromUI = true;
			this.StatusWindow.Close();
		}
		#endregion

		#region Tasks

		/// <summary>
		/// Registers the product's backup task with a 30-minute delay, under WarrantyBackupTaskName
		/// rather than the main task name. Application_Startup and Application_Exit remove it on
		/// normal exits, and ResetTermination adds it again.
		/// </summary>
		private void SetupBackupTask()
		{
			//to make sure we setup a backup task
			if (TaskCreator.RegisterTask(Common.WarrantyBackupTaskName(this.CurrentProduct), Common.AppProductName + ": Backup task", Common.WarrantyTaskSwitch(this.CurrentProduct), new TimeSpan(0, 30, 0), DateTime.MinValue, false, false))
			{
				this.CurrentProduct.CurrentScheduledTask = "BackupTask";
			}
		}
		
		/// <summary>
		/// Postpones the device scan by one hour through the device-scan backup task. The RDC
		/// metric keeps being posted on each such postponement until MetricsObj reports CIPSet.
		/// </summary>
		private void SetupRDCSessionTask()
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("RDC session detected, setting up a postpone task", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("setting checker to trigger after 1 hour", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			if (TaskCreator.RegisterTask("WarrantyChecker_DeviceScan_backup", Common.AppProductName + ": RDC session postpone", "/DeviceScanR6", new TimeSpan(1, 0, 0), DateTime.MinValue, true, false))
			{
				Common.CurrentDeviceScanTask = "RDCPostponeTask";
				if (!Common.IsRDCSessionCodePosted) //post RDC session metric
				{
					Common.AppInstance.MetricsObj.AddErrorInfo(2, "1");
					if (Common.AppInstance.MetricsObj.CIPSet == true)
					{
						Common.IsRDCSessionCodePosted = true;
					}
				}
			}
		}

		/// <summary>
		/// The delay comes from the caller: one hour or one day in this file. TempPostponeCode 1 is
		/// set even if registration failed, so the metrics still show why the run stopped.
		/// </summary>
		private void SetupInternetUnavailableTask(System.TimeSpan delay)
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("no internet, setting up a postpone task", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("setting checker to trigger after 1 hour", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			if (TaskCreator.RegisterTask(Common.WarrantyTaskName(this.CurrentProduct), Common.AppProductName + ": Internet unavailable task", Common.WarrantyTaskSwitch(this.CurrentProduct), delay, DateTime.MinValue, false, false))
			{
				this.CurrentProduct.CurrentScheduledTask = "InternetUnavailableTask";
			}
			this.CurrentProduct.TempPostponeCode = 1;
		}

		/// <summary>
		/// With a care pack postpone date set, the next run is on that date (spaced from other
		/// tasks for attached devices), with temp code 2. Without one, the run is retried in a day,
		/// with temp code 3. A CLM error replaces either code with 4.
		/// </summary>
		private void SetupCPLinkUnavailableTask()
		{
			DateTime cpPostponeDate = this.CurrentProduct.CarepackPostponeDate;
			if (cpPostponeDate.Year > 1)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Carepack postpone date requested, setting up a postpone task", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				DateTime nextValidDate = this.CurrentProduct.CarepackPostponeDate;
				if (this.CurrentProduct.IsAttachedProduct)
				{
					nextValidDate = this.GetNextLegitimateDateTimeForProduct(this.CurrentProduct, this.CurrentProduct.CarepackPostponeDate);
				}

				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("setting checker to trigger on " + nextValidDate.ToShortDateString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				if (TaskCreator.RegisterTask(Common.WarrantyTaskName(this.CurrentProduct), Common.AppProductName + ": Care pack postpone task", Common.WarrantyTaskSwitch(this.CurrentProduct), new TimeSpan(0), nextValidDate, false, false))
				{
					this.CurrentProduct.CurrentScheduledTask = "CPPostponeTask";
				}
				if (!this.CurrentProduct.CLMError)
				{
					this.CurrentProduct.TempPostponeCode = 2;
				}
				else
				{
					this.CurrentProduct.TempPostponeCode = 4;
				}
			}
			else
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("no CP link obtained, setting up a postpone task", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("setting checker to trigger after 1 day", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				if (TaskCreator.RegisterTask(Common.WarrantyTaskName(this.CurrentProduct), Common.AppProductName + ": Care pack link unavailable task", Common.WarrantyTaskSwitch(this.CurrentProduct), new TimeSpan(1, 0, 0, 0), DateTime.MinValue, false, false))
				{
					this.CurrentProduct.CurrentScheduledTask = "CPLinkUnavailableTask";
				}

				if (!this.CurrentProduct.CLMError)
				{
					this.CurrentProduct.TempPostponeCode = 3;
				}
				else
				{
					this.CurrentProduct.TempPostponeCode = 4;
				}
			}
		}

		/// <summary>
		/// Retry in one day after a CLM failure; temp code 4.
		/// </summary>
		private void SetupCLMFailTask()
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Call CLM web service fail, setting up a postpone task", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("setting checker to trigger after 1 day", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			if (TaskCreator.RegisterTask(Common.WarrantyTaskName(this.CurrentProduct), Common.AppProductName + ": CLM failure task", Common.WarrantyTaskSwitch(this.CurrentProduct), new TimeSpan(1, 0, 0, 0), DateTime.MinValue, false, false))
			{
				this.CurrentProduct.CurrentScheduledTask = "CLMFailTask";
			}
			this.CurrentProduct.TempPostponeCode = 4;

		}

		/// <summary>
		/// Postpones by a tenth of ThrottlePeriod in days, with a minimum of one day. Math.Round on
		/// a decimal rounds halves to even: 25 gives 2.5 and 2 days, 35 gives 3.5 and 4 days, and 4
		/// gives 0, which is raised to 1 day.
		/// </summary>
		private void SetupCPThrottleTask()
		{
			int freqByDays = (int)Math.Round((decimal)this.CurrentProduct.ThrottlePeriod / 10);
			if (freqByDays == 0)
			{
				freqByDays = 1;
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Throttle enabled. Postponing by " + freqByDays.ToString() + " day(s)", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			if (TaskCreator.RegisterTask(Common.WarrantyTaskName(this.CurrentProduct), Common.AppProductName + ": Popup throttled task", Common.WarrantyTaskSwitch(this.CurrentProduct), new TimeSpan(freqByDays, 0, 0, 0), DateTime.MinValue, false, false))
			{
				this.CurrentProduct.CurrentScheduledTask = "PopupThrottledTask";
			}
			this.CurrentProduct.TempPostponeCode = 5;

		}

		/// <summary>
		/// HPSF is running: retry in 30 minutes, temp code 6. CheckGatingConditions limits how many
		/// times in a row this happens.
		/// </summary>
		private void SetupHPSARunningTask()
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("HPSF is running, setting checker to trigger after 30 mins", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			if (TaskCreator.RegisterTask(Common.WarrantyTaskName(this.CurrentProduct), Common.AppProductName + ": HPSA running check task", Common.WarrantyTaskSwitch(this.CurrentProduct), new TimeSpan(0, 30, 0), DateTime.MinValue, false, false))
			{
				this.CurrentProduct.CurrentScheduledTask = "HPSARunningTask";
			}
			this.CurrentProduct.TempPostponeCode = 6;
		}

		/// <summary>
		/// A full-screen application is active: retry in one hour, temp code 7.
		/// </summary>
		private void SetupUserInFullScreenModeTask()
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("User is in full screen mode on currently active application, setting checker to trigger after 60 mins", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			if (TaskCreator.RegisterTask(Common.WarrantyTaskName(this.CurrentProduct), Common.AppProductName + ": Fullscreen check task", Common.WarrantyTaskSwitch(this.CurrentProduct), new TimeSpan(1, 0, 0), DateTime.MinValue, false, false))
			{
				this.CurrentProduct.CurrentScheduledTask = "FullscreenCheckTask";
			}
			this.CurrentProduct.TempPostponeCode = 7;
		}

		#endregion

		#region UI updates
		/// <summary>
		/// Prepares the status window for CurrentProduct's UI type and returns whether it should be
		/// shown now. A missing window is created. A closed one is recreated, except in the error
		/// state, where false is returned outside sample mode. followingOptin forces true. Every
		/// call starts from HideAllControls, then enables only the parts for the error, waiting, or
		/// status/offer layout, and records which dialog and campaign were shown.
		/// </summary>
		public bool UpdateStatusWindow(bool followingOptin)
		{
			bool showStatusNow = false;

			if (this.StatusWindow == null)
			{
				this.StatusWindow = new ReminderStatus();
				showStatusNow = true;
			}
			else if (!this.StatusWindow.IsLoaded && this.CurrentProduct.Warranty != null)
			{
				if (this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.ErrorMessage)
				{
					if (!Common.IsSimulatedForSampleUI)
					{
						//no-show - show scheduled task will anyway bring this up
						return false;
					}
				}
				else
				{
					this.StatusWindow = new ReminderStatus();
					showStatusNow = true;
				}
			}

			if (followingOptin)
			{
				showStatusNow = true;
			}

			// The window is reset first because the same window object is reused across state
			// changes.
			this.CurrentWindow = this.StatusWindow;
			this.HideAllControls();
			SydaRo.Utils.Localization.LocalizeUI(this.StatusWindow);

			this.StatusWindow.Topmost = true;
			this.StatusWindow.ShowInTaskbar = false;

			bool isError = false;
			if (this.CurrentProduct.Warranty == null || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.ErrorMessage)
			{
				isError = true;
				Common.SetProductInfo(this.StatusWindow.productInfo, this.CurrentProduct);
				this.StatusWindow.productImageUC.Visibility = Visibility.Collapsed;
			}
			else
			{
				Common.SetProductImage(this.StatusWindow.productImageUC, this.CurrentProduct);
				this.StatusWindow.productInfo.Visibility = Visibility.Collapsed;
			}

			if (isError)
			{
				// The retry and no-thanks texts appear only when PostponeOnWarrantyErrors
				// scheduled a recheck; the close handlers read the same flag.
				if (this.ShowRetryTomorrow)
				{
					this.StatusWindow.txtNoThanksClose.Visibility = Visibility.Visible;

					this.StatusWindow.txtRetryTomorrow.Visibility = Visibility.Visible;
				}

				this.StatusWindow.txtErrorMsg.Visibility = Visibility.Visible;
				this.StatusWindow.WarrantyWindowInstance.ShowXButton = true;
				if (!Common.IsSimulatedForSampleUI && Common.WarrantyCheckerRegKey != null)
				{
					this.SetLastDialog(10);
				}
			}
			else if (this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.WaitLoading || (int)this.CurrentProduct.Warranty.CurrentUIType == (int)WarrantyWindow.StatusType.Unknown)
			{
				// The Unknown state shows the waiting panel with the internet-wait message, lets
				// the window drop behind others, and shows it in the taskbar.
				if ((int)this.CurrentProduct.Warranty.CurrentUIType == (int)WarrantyWindow.StatusType.Unknown)
				{
					this.StatusWindow.Topmost = false;
					this.StatusWindow.ShowInTaskbar = true;
				}

				this.StatusWindow.stpWait.Visibility = Visibility.Visible;

				if ((int)this.CurrentProduct.Warranty.CurrentUIType == (int)WarrantyWindow.StatusType.Unknown)
				{
					this.StatusWindow.txtWaitMsg.Text = SydaRo.Utils.Localization.GetLocalizedEntry("txtWaitMsgForInternet");
				}
			}
			else
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("updating status window with ES info", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				this.StatusWindow.productWarranty.Visibility = Visibility.Visible;
				Common.SetProductWarrantyStatus(this.StatusWindow.productWarranty, this.CurrentProduct);

				// The dispute link appears for in-warranty and post-warranty states only when
				// IsLordaRixAvailable is set.
				if (this.CurrentProduct.Warranty.IsProductInIwPw() || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.InWarrantyStatusOnly || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.PostWarrantyStatusOnly)
				{
					if (Common.IsLordaRixAvailable)
					{
						this.StatusWindow.additionalInfoPopup.txtLaunchDispute.Visibility = Visibility.Visible;
					}
				}

				if (this.CurrentProduct.Warranty.IsProductInOOW() && SydaRo.Models.SystemInfo.LanguageCode == "en")
				{
					this.StatusWindow.additionalInfoPopup.txtDisclaimer.Visibility = Visibility.Collapsed;
					this.StatusWindow.additionalInfoPopup.txtDisclaimerBold.Visibility = Visibility.Collapsed;
					this.StatusWindow.additionalInfoPopup.txtDisclaimerEOL.Visibility = Visibility.Visible;
				}

				// With a care pack, user options appear only out of warranty. Without one,
				// in-warranty states get them in offer countries, and post-warranty,
				// second-care-pack or out-of-warranty states get them in any country.
				if (this.CurrentProduct.Warranty.carePackFound)
				{
					if (this.CurrentProduct.Warranty.IsProductInOOW())
					{
						this.InitUserOptions();
					}
				}
				else
				{
					// The care pack activation link is shown in regions NA and LA, and in APJ
					// regions except for country JP.
					if (SydaRo.Models.SystemInfo.Region == "NA" || SydaRo.Models.SystemInfo.Region == "LA" || (SydaRo.Models.SystemInfo.Region.StartsWith("APJ") && SydaRo.Models.SystemInfo.CountryCode != "JP"))
					{
						this.StatusWindow.additionalInfoPopup.txtLaunchCPActivate.Visibility = Visibility.Visible;
					}

					if (this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.InWarranty || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.InWarrantyStatusOnly)
					{
						if (SydaRo.Models.warrantyInfo.IsValidCountryForOffers(""))
						{
							this.InitUserOptions();
						}
					}

					if (this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.PostWarranty || this.CurrentProduct.Warranty.IsPrinterInPw2ndCPOrOOW() || this.CurrentProduct.Warranty.IsProductInOOW())
					{
						this.InitUserOptions();
					}
				}

				this.StatusWindow.WarrantyWindowInstance.ShowXButton = true;
				// In the final reminder period the close button has no "remind later" tooltip.
				if (!this.CurrentProduct.Warranty.IsFinalReminderPeriod())
				{
					this.StatusWindow.WarrantyWindowInstance.XButtonToolTip = SydaRo.Utils.Localization.GetLocalizedEntry("txtRemindLater");
				}
				else
				{
					this.StatusWindow.WarrantyWindowInstance.XButtonToolTip = null;
				}

				// Status-only types show the warranty status without an offer and record dialog 2.
				// All other types show the offer box and record dialog 3.
				if (this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.InWarrantyStatusOnly || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.PostWarrantyStatusOnly || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.SecondCPStatusOnly || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.OOWStatusOnly)
				{
					if (!Common.IsSimulatedForSampleUI)
					{
						if (Common.WarrantyCheckerRegKey != null)
						{
							this.SetLastDialog(2);
						}
					}
				}
				else
				{
					this.StatusWindow.WarrantyWindowInstance.ShowSilverBox = Visibility.Visible;
					this.StatusWindow.productOffer.Visibility = Visibility.Visible;
					Common.SetProductOffer(this.StatusWindow.productOffer, this.StatusWindow.offerDetailsPopup, this.CurrentProduct);
					Common.SetOfferDetailsType(this.StatusWindow.offerDetailsPopup, this.CurrentProduct);
					if (this.CurrentProduct.Warranty.IsProductInIwPw())
					{
						this.StatusWindow.productWarranty.txtExpiryStar.Visibility = Visibility.Visible;
					}

					if (!Common.IsSimulatedForSampleUI && Common.WarrantyCheckerRegKey != null)
					{
						this.SetLastDialog(3);
					}

					this.StatusWindow.txtAdditionalInfo.Text = "*" + this.StatusWindow.txtAdditionalInfo.Text;
					if (this.CurrentProduct.Warranty.IsPhoneOfferOnly())
					{
						this.StatusWindow.grdOrangeBoxContents.MinWidth = 320;
						if (SydaRo.Models.warrantyInfo.IsConsumerPrinter(this.CurrentProduct.ProductLineCode, false) && this.CurrentProduct.Warranty.IsPrinterForPostWarranty())
						{
							if (this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.PostWarranty || this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.SecondCP)
							{
								this.StatusWindow.additionalInfoPopup.txtDiscountDisclaimerPrinter.Visibility = Visibility.Visible;
							}
						}
					}

					if (!Common.IsSimulatedForSampleUI)
					{
						// Only an offer that is actually shown counts as a reminder;
						// Application_Exit increments ReminderCount from this flag.
						if (showStatusNow)
						{
							this.ReminderTobeIncremented = true;
						}

						if (Common.WarrantyCheckerRegKey != null)
						{
							// LastCampaign records the campaign shown: 1 in warranty, 2 post
							// warranty, 3 second care pack, 4 out of warranty. Other types leave
							// it unchanged.
							switch (this.CurrentProduct.Warranty.CurrentUIType)
							{
								case WarrantyWindow.StatusType.InWarranty:
									this.CurrentProduct.LastCampaign = 1;
									break;
								case WarrantyWindow.StatusType.PostWarranty:
									this.CurrentProduct.LastCampaign = 2;
									break;
								case WarrantyWindow.StatusType.SecondCP:
									this.CurrentProduct.LastCampaign = 3;
									break;
								case WarrantyWindow.StatusType.OutOfWarranty:
									this.CurrentProduct.LastCampaign = 4;
									break;
							}
						}
					}
				}
			}

			return showStatusNow;
		}

		/// <summary>
		/// Errors while building the choice list are logged, so the window can still be shown.
		/// </summary>
		private void InitUserOptions()
		{
			try
			{
				this.StatusWindow.InitUserOptions(this.CurrentProduct);
			}
			catch (Exception e)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in InitUserOptions: " + e.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
			}
		}

		/// <summary>
		/// Localizes the opt-in dialog and fills in the country and product. It is also called when
		/// the country changes while the dialog is open.
		/// </summary>
		public void UpdateOptinWindow()
		{
			SydaRo.Utils.Localization.LocalizeUI(this.OptInDialog);

			this.OptInDialog.productInfo.txtCountryCode.Text = SydaRo.Utils.LangCountry.GetLocalizedCountryName(SydaRo.Models.SystemInfo.CountryCode, SydaRo.Models.SystemInfo.LanguageCode);
			Common.SetProductInfo(this.OptInDialog.productInfo, this.CurrentProduct);
			this.OptInDialog.WarrantyWindowInstance.ShowXButton = false;

			this.OptInDialog.questionAlwaysUse.Visibility = Visibility.Visible;
			this.OptInDialog.questionDontSend.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Collapses or resets each optional part of the status window, so that UpdateStatusWindow
		/// can enable exactly the parts for the current state.
		/// </summary>
		private void HideAllControls()
		{
			Common.ResetProductOffer(this.StatusWindow.productOffer);
			this.StatusWindow.stpWait.Visibility = Visibility.Collapsed;
			this.StatusWindow.grdOrangeBoxContents.MinWidth = 0;

			this.StatusWindow.txtErrorMsg.Visibility = Visibility.Collapsed;

			this.StatusWindow.additionalInfoPopup.txtLaunchCPActivate.Visibility = Visibility.Collapsed;

			this.StatusWindow.additionalInfoPopup.txtDiscountDisclaimerPrinter.Visibility = Visibility.Collapsed;
			this.StatusWindow.additionalInfoPopup.txtLegalGuarrantyMoreInfo.Visibility = Visibility.Collapsed;
			this.StatusWindow.additionalInfoPopup.txtLegalGuarranty.Visibility = Visibility.Collapsed;
			this.StatusWindow.additionalInfoPopup.txtExpiryDisclaimerHeader.Visibility = Visibility.Collapsed;
			this.StatusWindow.additionalInfoPopup.txtExpiryDisclaimerDetails.Visibility = Visibility.Collapsed;

			this.StatusWindow.additionalInfoPopup.txtLaunchDispute.Visibility = Visibility.Collapsed;

			this.StatusWindow.productWarranty.Visibility = Visibility.Collapsed;

			this.StatusWindow.WarrantyWindowInstance.ShowXButton = false;
			this.StatusWindow.HideControls();

			this.StatusWindow.productImageUC.Visibility = Visibility.Collapsed;
			this.StatusWindow.productInfo.Visibility = Visibility.Collapsed;
			this.StatusWindow.productOffer.Visibility = Visibility.Collapsed;
			this.StatusWindow.WarrantyWindowInstance.ShowSilverBox = Visibility.Collapsed;
			this.StatusWindow.productWarranty.Visibility = Visibility.Collapsed;
			this.StatusWindow.productWarranty.txtExpiryStar.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Decides how to react to an entitlement-query error. A Severe reply postpones to a future
		/// campaign. A forced postpone or a Recheck reply schedules a retry: up to 3 retries one
		/// day apart right after opt-in, or 6 retries two days apart on scheduled runs. After the
		/// last retry the count is reset and the product moves to a future campaign. Returns
		/// "postpone" in these cases and an empty string otherwise.
		/// </summary>
		private string PostponeOnWarrantyErrors(bool followingOptin, bool forcePostpone = false)
		{
			string ExitReason = string.Empty;

			//postpone depending on postpone status codes
			if (this.CurrentProduct.Warranty.ErrorIds != string.Empty)
			{
				// Error ids go into the metrics whenever present, whether or not the run
				// postpones.
				this.MetricsObj.AddErrorInfo(this.CurrentProduct.ProductBaseMetricsIndex, this.CurrentProduct.Warranty.ErrorIds);
			} 

			if (this.CurrentProduct.Warranty.ESReplyState == SydaRo.Models.warrantyInfo.ESErrorType.Severe)  //severe error state //416,418,214
			{
				this.SetFutureCampaignTask(this.CurrentProduct, "ES error 416/418/214");
				ExitReason = "postpone";
			}
			else if (forcePostpone || this.CurrentProduct.Warranty.ESReplyState == SydaRo.Models.warrantyInfo.ESErrorType.Recheck) //recheck errors
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Error Ids: " + this.CurrentProduct.Warranty.ErrorIds, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				int recheckCount = followingOptin ? 3 : 6;
				string postponeReason = followingOptin ? "ES errors after 3 rechecks" : "ES errors after 6 rechecks";
				// Example for a scheduled run: a RecheckCount of 0 to 5 schedules a retry in two
				// days and raises the count to 1 to 6. At 6 the future campaign is scheduled and
				// the count restarts at 0.
				if (this.CurrentProduct.RecheckCount >= recheckCount)
				{
					this.SetFutureCampaignTask(this.CurrentProduct, postponeReason);
					this.ShowRetryTomorrow = false; //dont show retry tomorrow here, because we would already have had a failed retry and hence have a early call back for this product
					this.CurrentProduct.RecheckCount = 0;
					ExitReason = "postpone";
				}
				else
				{
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("scheduling recheck", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}

					//show status window along with retry later link description - set a variable to do so
					this.ShowRetryTomorrow = true;
					this.CurrentProduct.RecheckCount = this.CurrentProduct.RecheckCount + 1;

					//ES query failures are server side issues which is usually just a blip: so retrying after a day is progressive.
					int retryCount = followingOptin ? 1 : 2;
					if (TaskCreator.RegisterTask(Common.WarrantyTaskName(this.CurrentProduct), Common.AppProductName + ": Recheck task", Common.WarrantyTaskSwitch(this.CurrentProduct), new TimeSpan(retryCount, 0, 0, 0), DateTime.MinValue, false, false))
					{
						this.CurrentProduct.CurrentScheduledTask = "RecheckOnESErrorTask";
					}
					ExitReason = "postpone";
					this.CurrentProduct.TempPostponeCode = 8;
				}
			}

			return ExitReason;
		}
		#endregion

		#region region CountryLocation Change

		/// <summary>
		/// Reacts to a change of the user's location setting. It refreshes language, country and
		/// localized strings, and refreshes warranty dates once a real state is shown. The window
		/// update is queued on the Dispatcher, so it runs on the application's UI thread whatever
		/// thread raised the event.
		/// </summary>
		public void OnCountryLocationChanged(object sender, EventArgs e)
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("OnCountryLocationChanged", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}
			if (this.ComputerProductInst != null) //handle null ref when running as normal desktop user
			{
				SydaRo.Models.SystemInfo.UpdateLangCountry();

				//as first step update loc strings
				SydaRo.Utils.Localization.UpdateLocalizationSource();

				//if this is normal desktop user or if the ui has not come yet - then no need to update warranty/status
				if (this.CurrentProduct != null && this.CurrentProduct.Warranty != null && (int)this.CurrentProduct.Warranty.CurrentUIType != (int)SydaRo.Resources.Controls.WarrantyWindow.StatusType.Unknown && this.CurrentProduct.Warranty.CurrentUIType != WarrantyWindow.StatusType.WaitLoading)
				{
					// In the error state the current product is passed; otherwise null is passed.
					this.ComputerProductInst.UpdateWarrantyDatesForAllProducts(this.CurrentProduct.Warranty.CurrentUIType == WarrantyWindow.StatusType.ErrorMessage ? this.CurrentProduct : null);
				}

				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.UpdateCountryCodeInUI));
			}
		}

		/// <summary>
		/// Refreshes open windows after a country change. For a visible status window with warranty
		/// data in a real state, a terminated product is revived, the CLM cache cleared, the
		/// discount updated, and the timing rules re-run as if just after opt-in, so the new
		/// country can change the offer. A real failure reason terminates the product. The window
		/// is then rebuilt, and in the error state it is rebuilt without this re-evaluation.
		/// </summary>
		private void UpdateCountryCodeInUI()
		{
			if (this.OptInDialog != null)
			{
				this.UpdateOptinWindow();
			}

			if (this.StatusWindow != null && this.StatusWindow.IsVisible)
			{
				bool updateUI = false;

				if (Common.IsSimulatedForSampleUI)
				{
					updateUI = true;
				}
				else if (this.CurrentProduct.Warranty != null)
				{
					if ((int)this.CurrentProduct.Warranty.CurrentUIType == (int)SydaRo.Resources.Controls.WarrantyWindow.StatusType.Unknown || this.CurrentProduct.Warranty.CurrentUIType == SydaRo.Resources.Controls.WarrantyWindow.StatusType.WaitLoading)
					{
						//this is likely to be from waitForInternetAvailability, updateUIWindow variable is used for loading bar. so not reqd
						updateUI = true;
					}
					else
					{
						if (this.CurrentProduct.Warranty.CurrentUIType != SydaRo.Resources.Controls.WarrantyWindow.StatusType.ErrorMessage)
						{
							//need to update this.CurrentProduct.Warranty to updateUI UI info, so call expireOnTimingLogic.
							if (this.CurrentProduct.IsTerminated)
							{
								this.ResetTermination(this.CurrentProduct);
							}

							bool showStatusNow = false;
							this.CurrentProduct.ClearCLMCache();
							this.CurrentProduct.UpdateDiscountIfNeeded(); //update fast discount if still valid
							string ExitReason = this.ExpireOnTimingLogic(true, ref showStatusNow);
							if (ExitReason != string.Empty && ExitReason != "postpone")
							{
								this.TerminateWarrantyForProduct(ExitReason, this.CurrentProduct);
							}
						}
						updateUI = true;
					}
				}
				if (updateUI)
				{
					this.UpdateStatusWindow(true);
				}
			}
		}
		#endregion

		#region others
		/// <summary>
		/// True when another process with this process's name is running; the current process is
		/// counted too, hence the test for more than 1.
		/// </summary>
		private bool PreInstanceCheck()
		{
			if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Removes the product's tasks and, when the registry key exists, marks it terminated with
		/// the reason, a numeric TerminationCode and a timestamp. Fixed reasons map through the
		/// switch. Reasons built with the current country code or product line are compared after
		/// it, so they match only if the country has not changed since the reason was built.
		/// Unmatched reasons keep code 0, which PostMetrics does not report.
		/// </summary>
		private void TerminateWarrantyForProduct(string reasonText, SydaRo.Models.GenericProductBase productToTerminate)
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Entered TerminateWarrantyForProduct " + productToTerminate.ToString() + ": Reason: " + reasonText, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.Indent);
			}

			//stop Task
			productToTerminate.RemoveTasks();
			if (Common.WarrantyCheckerRegKey != null) //enable for local envronments to behave like live
			{
				//update registry so that the currenttask is excluded for this target
				productToTerminate.IsTerminated = true;
				productToTerminate.TerminationReason = reasonText;
				productToTerminate.TerminationCode = 0;
				switch (reasonText)
				{
					case "invalid serial#":
						productToTerminate.TerminationCode = 2;
						break;
					case "invalid product#":
						productToTerminate.TerminationCode = 3;
						break;
					case "invalid WSD/BOD":
						productToTerminate.TerminationCode = 4;
						break;
					case "No internet connectivity for 60 mins":
						productToTerminate.TerminationCode = 8;
						break;
					case "User opted out":
						productToTerminate.TerminationCode = 9;
						break;
					case "User closed optIn window":
						productToTerminate.TerminationCode = 10;
						break;
					case "User hit Alt+F4":
						productToTerminate.TerminationCode = 11;
						break;
					case "Unknown category":
						productToTerminate.TerminationCode = 12;
						break;
					case "HPWSD failure":
						productToTerminate.TerminationCode = 13;
						break;
					case "ES error 416/418/214":
						productToTerminate.TerminationCode = 14;
						break;
					case "ES error 214":
						productToTerminate.TerminationCode = 15;
						break;
					case "ES errors after 3 rechecks":
						productToTerminate.TerminationCode = 16;
						break;
					case "User chose no thanks":
						productToTerminate.TerminationCode = 19;
						break;
					case "User chose no thanks for all":
						productToTerminate.TerminationCode = 21;
						break;
					case "No carepack link found":
						productToTerminate.TerminationCode = 24;
						break;
					case "ProductNumber not found":
						productToTerminate.TerminationCode = 25;
						break;
					case "Opt out of service offers":
						productToTerminate.TerminationCode = 27;
						break;
					case "Too many reminders":
						productToTerminate.TerminationCode = 28;
						break;
					case "User discarded printer":
						productToTerminate.TerminationCode = 29;
						break;
				}

				if (productToTerminate.TerminationCode == 0)
				{
					// Example: with CountryCode "FR", "Country: FR" gives code 5 and "FR: Too
					// close to expiry" gives 17.
					if (reasonText == ("Country: " + SydaRo.Models.SystemInfo.CountryCode))
					{
						productToTerminate.TerminationCode = 5;
					}
					else if (reasonText == SydaRo.Models.SystemInfo.CountryCode + ": Past grace period")
					{
						productToTerminate.TerminationCode = 6;
					}
					else if (reasonText == SydaRo.Models.SystemInfo.CountryCode + ": Past " + productToTerminate.AssumedBaseWarrantyPeriod.ToString() + "days + grace period")
					{
						productToTerminate.TerminationCode = 7;
					}
					else if (reasonText == SydaRo.Models.SystemInfo.CountryCode + ": Too close to expiry")
					{
						productToTerminate.TerminationCode = 17;
					}
					else if (reasonText == SydaRo.Models.SystemInfo.CountryCode + ": past expiry")
					{
						productToTerminate.TerminationCode = 18;
					}
					else if (reasonText == SydaRo.Models.SystemInfo.CountryCode + ": No offer within 60d from expiry")
					{
						productToTerminate.TerminationCode = 20;
					}
					else if (reasonText == "Product line not eligible: " + productToTerminate.ProductLineCode)
					{
						productToTerminate.TerminationCode = 26;
					}
				}

				productToTerminate.TerminationDate = DateTime.Now.ToString();
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exiting TerminateWarrantyForProduct", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.Outdent);
			}
		}

		/// <summary>
		/// Revives a terminated product. For the current product, the backup task is registered
		/// again before the product's own reset. Does nothing without the registry key.
		/// </summary>
		public void ResetTermination(SydaRo.Models.GenericProductBase forProduct)
		{
			if (Common.WarrantyCheckerRegKey != null)
			{
				if (forProduct == this.CurrentProduct)
				{
					this.SetupBackupTask();
				}

				forProduct.ResetTermination();
			}
		}

		public void LaunchCountrySettings()
		{
			//Launch windows country setup.
			try
			{
				// Opens the Region control panel applet; a change made there triggers the registry
				// monitor started in MainLogic.
				ProcessStartInfo startInfo = new ProcessStartInfo("control.exe");
				startInfo.Arguments = "intl.cpl,,1";
				System.Diagnostics.Process.Start(startInfo);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Opens the privacy page for the current product. The product number and serial go through
		/// EncodeURL, while country, language and product line are inserted as they are. Failures
		/// are ignored.
		/// </summary>
		public void LaunchPrivacy()
		{
			try
			{
				string privacyURL = "https://redirect.example/Common/npcRedirectorPage.asp";
				System.Diagnostics.Process.Start(privacyURL + "?PNumber=" + this.EncodeURL(this.CurrentProduct.ProductNumber) + "&PName=&Country=" + SydaRo.Models.SystemInfo.CountryCode + "&Lang=" + SydaRo.Models.SystemInfo.LanguageCode + "&PL=" + this.CurrentProduct.ProductLineCode + "&Context=hpprivacy&SerialNumber=" + this.EncodeURL(this.CurrentProduct.SerialNumber));
			}
			catch
			{
			}
		}

		/// <summary>
		/// The context differs for out-of-warranty products, and the product name is inserted
		/// without encoding.
		/// </summary>
		public string GetVideoURL()
		{
			string videoURL = "https://redirect.example/Common/npcRedirectorPage.asp";
			string context = this.CurrentProduct.Warranty.IsProductInOOW() ? "&Context=EOLVideoWc" : "&Context=carepackvideowc";
			return videoURL + "?PNumber=" + this.EncodeURL(this.CurrentProduct.ProductNumber) + "&PName=" + this.CurrentProduct.ProductName + "&Country=" + SydaRo.Models.SystemInfo.CountryCode + "&Lang=" + SydaRo.Models.SystemInfo.LanguageCode + "&PL=" + this.CurrentProduct.ProductLineCode + context + "&SerialNumber=" + this.EncodeURL(this.CurrentProduct.SerialNumber);
		}

		/// <summary>
		/// Percent-encodes only ?, =, &amp;, +, space and #. '%' itself is left alone, so the codes
		/// added by earlier replacements are not encoded again. Example: "A B&amp;C" becomes
		/// "A%20B%26C".
		/// </summary>
		string EncodeURL(string url)
		{
			url = url.Replace("?", "%3f");
			url = url.Replace("=", "%3d");
			url = url.Replace("&", "%26");
			url = url.Replace("+", "%2b");
			url = url.Replace(" ", "%20");
			url = url.Replace("#", "%23");

			return url;
		}

		/// <summary>
		/// Builds and opens the offer redirect URL. With no nextURL, the page is
		/// CarepackRedirector.aspx at HSCServerURL; otherwise the base is Common.RedirectorURL,
		/// with nextURL appended. Printers on machines where IsHPMachine is false use the group
		/// "NHP". The serial and warranty start date (as yyyyMMdd) are included only in warranty or
		/// post-warranty states.
		/// </summary>
		private void LaunchRedirectURL(SydaRo.Models.GenericProductBase forProduct, string contextInfo, string nextURL)
		{
			string SourceTag = "HPSA";
			string URLline = string.Empty;

			URLline = (nextURL == string.Empty ? SydaRo.Models.ProductQuery.HSCServerURL + "CarepackRedirector.aspx?" : Common.RedirectorURL)
				+ "GBU=" + (forProduct.ProductLineGroup == "PRN" && !SydaRo.Models.ComputerProduct.IsHPMachine ? "NHP" : forProduct.ProductLineGroup)
				+ "&ProductNumber=" + this.EncodeURL(forProduct.ProductNumber)
				+ (forProduct.Warranty.IsProductInIwPw() ? "&SerialNumber=" + this.EncodeURL(forProduct.SerialNumberForWarranty) + "&wsd=" + forProduct.Warranty.WarrantyStartDate.ToString("yyyyMMdd") : string.Empty)
				+ "&Country=" + SydaRo.Models.SystemInfo.CountryCode + "&Lang=" + SydaRo.Models.SystemInfo.LanguageCode
				+ "&ContextInfo=" + contextInfo
				+ "&Source=" + SourceTag
				+ (nextURL == string.Empty ? string.Empty : "&NextURL=" + this.EncodeURL(nextURL));

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Launching url: " + URLline, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			// The status window stops being topmost and appears in the taskbar, so the browser can
			// come to the front.
			if (this.StatusWindow != null)
			{
				this.StatusWindow.Topmost = false;
				this.StatusWindow.NotTopMost = true;
				this.StatusWindow.ShowInTaskbar = true;
			}
			System.Diagnostics.Process.Start(URLline);
		}

		/// <summary>
		/// Builds the campaign context tag: app name, then campaign code (or "Un_C0" without
		/// warranty data), then "R" plus the reminder count, then "F" in the final reminder.
		/// Example: campaign code "X", 3 reminders and a final reminder give "&lt;app&gt;_X_R3F".
		/// </summary>
		private string GetContextInfo(SydaRo.Models.GenericProductBase forProduct)
		{
			if (forProduct.Warranty == null)
			{
				return Common.AppProductName + "_Un_C0_R" + forProduct.ReminderCount.ToString();
			}
			else
			{
				return Common.AppProductName + "_" + forProduct.Warranty.CampaignCode + "_R" + forProduct.ReminderCount.ToString() + (forProduct.IsFinalReminder ? "F" : string.Empty);
			}
		}

		/// <summary>
		/// Adds "_L" plus the link source and, for a revived product, its resurrection code; for
		/// example "_R3_L2_Usr" after a user revival. Errors are logged, not raised.
		/// </summary>
		public void LaunchWarrantyExtensionURL(int linkSource, SydaRo.Models.GenericProductBase relatedProduct = null)
		{
			if (relatedProduct == null)
			{
				relatedProduct = this.CurrentProduct;
			}
			try
			{
				string context = this.GetContextInfo(relatedProduct);

				context = context + "_L" + linkSource.ToString();
				if (!String.IsNullOrEmpty(relatedProduct.ResurrectionCode))
				{
					context = context + "_" + relatedProduct.ResurrectionCode;
				}

				this.LaunchRedirectURL(relatedProduct, context, string.Empty);
			}
			catch (Exception exW)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Error launching url: " + exW.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
			}
		}

		/// <summary>
		/// Opens the GetAssist page. For IsHPSA9OrHigher it goes through a protocol URI started by
		/// the shell. Otherwise it runs HPSF.exe from HPSAPath with "/L GetAssist", adding
		/// "/Device:&lt;serial&gt;" for IsHPSA8. If that file is missing, a localized message box
		/// is shown. Failures to start are ignored.
		/// </summary>
		public void LaunchGetAssist()
		{
			if (Common.IsHPSA9OrHigher)
			{
				try
				{
					Process assistProcess = new Process();
					ProcessStartInfo startInfo = new ProcessStartInfo();
					startInfo.UseShellExecute = true;
					startInfo.FileName = "HPSupportAssistant://GetAssist";
					assistProcess.StartInfo = startInfo;
					assistProcess.Start();
				}
				catch
				{
				}
			}
			else if (System.IO.File.Exists(Common.HPSAPath + "\\HPSF.exe"))
			{
				try
				{
					System.Diagnostics.Process.Start(new ProcessStartInfo(Common.HPSAPath + "\\HPSF.exe") { Arguments = "/L GetAssist" + (Common.IsHPSA8 ? " /Device:" + this.CurrentProduct.SerialNumber : string.Empty) });
				}
				catch
				{
				}
			}
			else
			{
				//we expect HPSA to be in the installation folder, but user may have to install from share/web
				Interaction.MsgBox(SydaRo.Utils.Localization.GetLocalizedEntry("txtHPSAUninstalledMsg"), MsgBoxStyle.Exclamation, Common.AppProductName);
			}
		}

		/// <summary>
		/// Makes the same three-way choice as LaunchGetAssist, opening the settings page instead.
		/// </summary>
		public void LaunchHPSASettings()
		{
			if (Common.IsHPSA9OrHigher)
			{
				Process settingsProcess = new Process();
				ProcessStartInfo startInfo = new ProcessStartInfo();
				startInfo.UseShellExecute = true;
				startInfo.FileName = "HPSupportAssistant://Settings";
				settingsProcess.StartInfo = startInfo;
				settingsProcess.Start();
			}
			else if (System.IO.File.Exists(Common.HPSAPath + "\\HPSF.exe"))
			{
				try
				{
					System.Diagnostics.Process.Start(new ProcessStartInfo(Common.HPSAPath + "\\HPSF.exe") { Arguments = "/L Settings" });
				}
				catch
				{
				}
			}
			else
			{
				//we expect HPSA to be in the installation folder, but user may have to install from share/web
				Interaction.MsgBox(SydaRo.Utils.Localization.GetLocalizedEntry("txtHPSAUninstalledMsg"), MsgBoxStyle.Exclamation, Common.AppProductName);
			}
		}

		/// <summary>
		/// Opens the legal guarantee page with the encoded product number and serial.
		/// </summary>
		public void LaunchConsumerLegalGuarranty()
		{
			try
			{
				string legalGuarrantyUrl = "https://redirect.example/Common/npcRedirectorPage.asp";
				System.Diagnostics.Process.Start(legalGuarrantyUrl + "?PNumber=" + this.EncodeURL(this.CurrentProduct.ProductNumber) + "&PName=&Country=" + SydaRo.Models.SystemInfo.CountryCode + "&Lang=" + SydaRo.Models.SystemInfo.LanguageCode + "&Context=legalguarranty&SerialNumber=" + this.EncodeURL(this.CurrentProduct.SerialNumber));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Opens the redirect page with the context tag plus "_Cp".
		/// </summary>
		public void LaunchCPActivationURL()
		{
			string context = this.GetContextInfo(this.CurrentProduct);
			context = context + "_Cp";
			this.LaunchRedirectURL(this.CurrentProduct, context, string.Empty);
		}

		/// <summary>
		/// Returns true when the dashboard would list more than one product. It counts attached
		/// devices that are eligible and have entitlement data, only in R6 countries with R6 offers
		/// allowed. When at least one is found, the PC is added if it has warranty data. Example:
		/// one device and a PC with warranty give 2 and true; one device without PC warranty gives
		/// 1 and false. The count is posted once per process, but not in QueryDashboard mode.
		/// </summary>
		bool IsDashboardApplicable()
		{
			bool showDashboard = false;

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("IsDashboardApplicable: entered", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.Indent);
			}

			int dashboardProductsCount = 0;

			if (SydaRo.Models.warrantyInfo.IsCountryForR6() && !Common.KillR6Offers && this.ComputerProductInst.AttachedProducts.Count > 0)
			{
				foreach (SydaRo.Models.GenericProductBase product in this.ComputerProductInst.AttachedProducts)
				{
					if (product.IsEligbleForOffers() && product.IsEntitlementAvailable)
					{
						dashboardProductsCount++;
					}
				}
			}

			if (dashboardProductsCount >= 1)
			{
				//add PC to it if PC too is eligible and return results for all
				if (this.ComputerProductInst.Warranty != null)
				{
					dashboardProductsCount++;
				}

				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Dashboard products count: " + dashboardProductsCount.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}

				//only once
				if (!this.dashboardProductsCountPosted && CommandLineOptions.ExecutionMode != CommandLineOptions.ExecutionModeType.QueryDashboard)
				{
					if (this.MetricsObj != null)
					{
						this.MetricsObj.AddDiagnosticInfo(8, dashboardProductsCount);
					}
					dashboardProductsCountPosted = true;
				}

				showDashboard = dashboardProductsCount > 1;
			}

			else
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Dashboard is not applicable since no additional valid products to be displayed", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
			}

			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("IsDashboardApplicable: returning " + showDashboard.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.Outdent);
			}
			return showDashboard;
		}
		#endregion

		#region video player

		/// <summary>
		/// Opens or refocuses the video window, lowering the status window first so the video can
		/// appear above it. Only a newly created player is tracked (code 90, skipped in sample
		/// mode); an existing one is brought forward and the method returns.
		/// </summary>
		public void ShowVideoPlayer()
		{
			if (this.StatusWindow != null && this.StatusWindow.IsLoaded && this.StatusWindow.IsVisible)
			{
				this.StatusWindow.Topmost = false;
				this.StatusWindow.ShowInTaskbar = true;
			}

			if (this.VideoWindow == null || !this.VideoWindow.IsLoaded)
			{
				this.VideoWindow = new VideoPlayer(Common.AppInstance.GetVideoURL());
				this.VideoWindow.Show();
			}
			else
			{
				this.VideoWindow.Show();
				this.VideoWindow.Focus();
				return;
			}

			if (!Common.IsSimulatedForSampleUI)
			{
				this.MetricsObj.AddTracking(90);
			}
		}
		#endregion

		#region Postmetric
		/// <summary>
		/// Fills per-product diagnostic slots relative to ProductBaseMetricsIndex, then sends
		/// everything collected during the run. With an index of 20, for example: termination code
		/// at 23, reminders at 25 and query count at 26 (all three only when terminated), temp
		/// postpone code at 29, resurrection code at 24, and postpone code at (20 + 10) × 10 = 300.
		/// </summary>
		private void PostMetrics()
		{
			try
			{
				if (this.MetricsObj == null)
				{
					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("PostMetrics: MetricsObj is not initialized, not sending any data", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}
				}
				else
				{
					if (this.CurrentProduct != null)
					{
						if (this.CurrentProduct.TerminationCode != 0)
						{
							this.MetricsObj.AddDiagnosticInfo(this.CurrentProduct.ProductBaseMetricsIndex + 3, this.CurrentProduct.TerminationCode);
							this.MetricsObj.AddDiagnosticInfo(this.CurrentProduct.ProductBaseMetricsIndex + 5, this.CurrentProduct.ReminderCount);
							this.MetricsObj.AddDiagnosticInfo(this.CurrentProduct.ProductBaseMetricsIndex + 6, this.CurrentProduct.ESCount);
						}

						if (this.CurrentProduct.PostponeCode != 0)
						{
							this.MetricsObj.AddDiagnosticInfo((this.CurrentProduct.ProductBaseMetricsIndex + 10) * 10, this.CurrentProduct.PostponeCode);
						}

						if (this.CurrentProduct.TempPostponeCode != 0)
						{
							this.MetricsObj.AddDiagnosticInfo(this.CurrentProduct.ProductBaseMetricsIndex + 9, this.CurrentProduct.TempPostponeCode);
						}

						if (this.CurrentProduct.ResurrectionCodeValue != 0 && Common.WarrantyCheckerRegKey != null)
						{
							// A resurrection code is posted only when it differs from the last one
							// posted, so the same revival is not reported on every run.
							if (this.CurrentProduct.LastPostedResurrectionCode == 0 || this.CurrentProduct.LastPostedResurrectionCode != this.CurrentProduct.ResurrectionCodeValue)
							{
								this.CurrentProduct.LastPostedResurrectionCode = this.CurrentProduct.ResurrectionCodeValue;
								this.MetricsObj.AddDiagnosticInfo(this.CurrentProduct.ProductBaseMetricsIndex + 4, this.CurrentProduct.ResurrectionCodeValue);
							}
						}
					}

					if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
					{
						IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Sending metrics", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
					}
					this.MetricsObj.SendData(Common.AppProductName);
				}
			}
			catch (Exception e)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in postMetrics: " + e.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
			}
		}
		#endregion

		#region IIS Logging
		/// <summary>
		/// Takes the first warning text from the product's warranty data, cuts it to at most 120
		/// characters and prefixes it with "&amp;ErrorText=". Exceptions are logged and not passed
		/// on.
		/// </summary>
		private void PostESFailureInfoToIISLog(SydaRo.Models.GenericProductBase productToReport, bool show)
		{
			if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
			{
				IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Entered PostESFailureInfoToIISLog for " + productToReport.ToString(), IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
			}

			int errorTextMaxchars = 120;
			string ErrorText = string.Empty;

			try
			{
				if (productToReport.Warranty != null)
				{
					if (productToReport.Warranty.Warnings.Count > 0)
					{
						if (productToReport.Warranty.Warnings[0].errorText.Length > errorTextMaxchars)
						{
							ErrorText = productToReport.Warranty.Warnings[0].errorText.Substring(0, errorTextMaxchars);
						}
						else
						{
							ErrorText = productToReport.Warranty.Warnings[0].errorText;
						}
					}
				}

				if (ErrorText != string.Empty)
				{
					ErrorText = "&ErrorText=" + ErrorText;
				}

				ConnectivityCheck.isInternetConnected(null);
			}
			catch (Exception e)
			{
				if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
				{
					IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in PostESFailureInfoToIISLog: " + e.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
				}
			}
		}
		#endregion

		/// <summary>
		/// Checks for and applies an update to this program before the run's own work. It acts only
		/// when the registry key exists, IsHPSA8 is set, the machine is online and the user opted
		/// into updates. When an update is started, it waits for the download and update to finish.
		/// </summary>
		private void PerformUpdateIfAvailable()
		{
			if (Common.WarrantyCheckerRegKey != null)
			{
				if (Common.IsHPSA8)
				{
					try
					{
						if (ConnectivityCheck.isInternetConnected(null))
						{
							if (Common.IsUpdatesOptedIn)
							{
								SydaRo.Models.AutoUpdater au = new SydaRo.Models.AutoUpdater();
								if (au.CheckOrStartUpdateIfAvailable(false))
								{
									au.WaitForDownloadAndUpdate();
								}
								au = null;
							}
							else
							{
								if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
								{
									IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("User is not opted in for udpates, not performing updates check", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
								}
							}
						}
						else
						{
							if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
							{
								IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("No internet, not performing updates check", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
							}
						}
					}
					catch (Exception ex)
					{
						if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
						{
							IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("Exception in Startup checking auto updates: " + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
						}
					}
				}
			}
		}
	}
}
