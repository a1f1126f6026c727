/*
 * Runs the license wizard as a sequence of awaited pages. RunAsync decides the route: it makes
 * sure the CodeMeter runtime is present, then handles a command-line import, an offered or resumed
 * upgrade, or the start page. After that come the certificate check and the main menu. Each step
 * builds a page view model, shows it through SetCurrentStep and awaits that page's result before
 * the next step begins. The WizardManager's StepChanged event feeds the Content property the view
 * binds to. The shared IMainData carries state between steps, such as DongleUpgrade, and the main
 * menu replaces it on each visit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using LicenseWizard.Tools;
using LicenseWizard.WibuLicenses;
using Microsoft.Win32;

namespace LicenseWizard
{
	public class MainVm : ViewModelBase, IBusyIndicator
	{
		/// <summary>
		/// Registry path and value name for the start page flag. The value is a DWORD under the
		/// current user's hive, so the flag is stored per user.
		/// </summary>
		private static readonly string RegistryKeyName = @"HKEY_CURRENT_USER\Software\DALRIREX\License Wizard";
		private static readonly string RegistryHideStartPageValue = "SkipStartPage";

		private IMainData m_MainData;
		private ViewModelBase m_Content;
		/// <summary>
		/// Owns the current step. Every page is shown by passing it to this manager, which raises
		/// StepChanged, and that event updates Content.
		/// </summary>
		private readonly WizardManager m_WizardManager;
		private bool m_IsBusy;
		private bool m_SkipStartPage;

		public ViewModelBase Content
		{
			get { return m_Content; }
			private set { SetProperty(ref m_Content, value); }
		}

		public MainVm()
			: this(new MainData())
		{
		}

		/// <summary>
		/// The order matters. ResetMainData throws on null before anything else is built. The
		/// manager needs this instance, and the StepChanged handler is attached before CurrentStep
		/// is set, so the first page already reaches Content.
		/// </summary>
		public MainVm(IMainData mainData)
		{
			ResetMainData(mainData);
			m_WizardManager = new WizardManager(this);
			m_SkipStartPage = GetInitialHideStartPage();
			WizardBaseVm initialPage = IsInDesignMode ? GetFirstDesignTimeStep(mainData) : GetFirstStep(mainData);

			m_WizardManager.StepChanged += StepChangedHandler;
			m_WizardManager.CurrentStep = initialPage;
		}

		protected void ResetMainData(IMainData mainData)
		{
			if (mainData == null) throw new ArgumentNullException("mainData");
			m_MainData = mainData;
		}


		/// <summary>
		/// Setting a different value writes it to the registry at once. Setting the same value
		/// writes nothing, because SetProperty reports no change.
		/// </summary>
		public bool SkipStartPage
		{
			get
			{
				return m_SkipStartPage;
			}
			set
			{
				if (SetProperty(ref m_SkipStartPage, value))
				{
					PersistHideStartPage(m_SkipStartPage);
				}
			}
		}

		/// <summary>
		/// A missing key or value yields null, which is not an int, so the result is false. A
		/// registry error is swallowed and also gives false, so startup never fails on this read.
		/// </summary>
		private static bool GetInitialHideStartPage()
		{
			try
			{
				var hideStartpage = Registry.GetValue(RegistryKeyName, RegistryHideStartPageValue, null);
				// A DWORD comes back boxed as int. Any non-zero value, for example 1, means skip.
				if (hideStartpage is int hideIt)
				{
					return hideIt != 0;
				}
			}
			catch
			{
			}
			return false;
		}

		private static void PersistHideStartPage(bool skipStartPage)
		{
			try
			{
				// Stored as DWORD 1 or 0, the same form that GetInitialHideStartPage reads back.
				Registry.SetValue(RegistryKeyName, RegistryHideStartPageValue, skipStartPage ? 1 : 0, RegistryValueKind.DWord);
			}
			catch (Exception exception)
			{
				// Note: persisting the setting is desirable, but not mandatory.
				// It could be the registry is write protected due to security restrictions.
				System.Diagnostics.Debug.WriteLine(exception.Message);
			}
		}

		/// <summary>
		/// Override to change first step 
		/// </summary>
		/// <param name="mainData">The current main data (service handling).</param>
		/// <returns></returns>
		protected WizardBaseVm GetFirstStep(IMainData mainData)
		{
			return new WizardStartVm(m_WizardManager, mainData);
		}


		/// <summary>
		/// Returns a wizard page that is suitable for showing during design time
		/// </summary>
		/// <param name="mainData"></param>
		/// <returns></returns>
		private WizardBaseVm GetFirstDesignTimeStep(IMainData mainData)
		{
			// Runs the real certificate check and license scan, so the designer shows a filled
			// licenses page instead of the start page.
			var check = new CertificateChecker();
			check.CollectRequiredCertificateData(MainData.GetCurrentVersion());
			check.VerifyCertificates();

			return new WizardLicensesVm(m_WizardManager, mainData, LoadLicenses());
		}

		#region page improting from externals
		/// <summary>
		/// The flow is linear and ends by shutting down the application. The command-line import,
		/// an accepted upgrade offer and the end of the main menu loop each end in Close.
		/// </summary>
		public async Task RunAsync(string[] args)
		{
			// Three outcomes. Null means the runtime is missing, no installer was found and Close
			// has already been called. True means the installer page ran after the start page was
			// shown. False means the runtime was already installed.
			bool? couldRun = await EnsureCodeMeterRuntimeAsync();
			if (!couldRun.HasValue)  return;
			// After an install the start page has already been shown, so true suppresses it below.
			bool abortSequence = couldRun.Value;

			// Exactly one argument after the first entry, which with
			// Environment.GetCommandLineArgs is the program path, is taken as a license file to
			// import. Otherwise the interactive flow runs.
			if (args.Length == 2)
			{
				string importFile = args[1];
				await ImportFromCommandLineAsync(importFile);
				Close();

				return;
			}
			
			// Only one upgrade offer is made per run. A software upgrade takes precedence over
			// dongle upgrades, and a resume is offered only when neither applies. A declined offer
			// sets abortSequence, which skips the start page but still leads on to certificates
			// and the main menu.
			if (m_MainData.CanInitiateUpgrade())
			{
				if (await OfferSoftwareLicenseUpgradeAsync())
				{
					Close();
					return;
				}
				abortSequence = true;
			}
			else
			{
				var upgradableDongles = m_MainData.GetUpgradableDongles();
				if (upgradableDongles.Any())
				{
					if (await OfferDongleUpgradeAsync(upgradableDongles))
					{
						Close();
						return;
					}
					abortSequence = true;
				}
				else if (m_MainData.IsUpgradeInProgress() || m_MainData.IsDongleUpgradeInProgress())
				{
					if (await OfferResumeUpgrade())
					{
						Close();
						return;
					}
					abortSequence = true;
				}
			}


			if (!abortSequence)
			{
				await ShowStartAsync();
			}

			// ShowCertificatesAsync returns false after installing or listing certificates, so the
			// check runs again until nothing is missing or the user skips.
			bool finished = false;
			while (!finished)
			{
				finished = await ShowCertificatesAsync();
			}

			// Viewing licenses returns false and shows the menu again. Creating a request or
			// importing a file returns true and ends the run.
			bool done = false;
			while (!done)
			{
				done = await ShowMainMenuAsync();
			}


			Close();
		}



		/// <summary>
		/// Returns false only when the user declines the proposal. Every later outcome returns
		/// true, including a failed request creation, and RunAsync then closes the application. In
		/// that failure case the upgrade is not marked as in progress.
		/// </summary>
		public async Task<bool> OfferSoftwareLicenseUpgradeAsync()
		{
			var proposeVm = new WizardProposeUpgradeVm(m_WizardManager, m_MainData);
			SetCurrentStep(proposeVm);

			var upgradeSuggestionAccepted = await proposeVm.WaitForUserAsync();
			if (!upgradeSuggestionAccepted) return false;

			AdditionalLicenseInfo requestInfo = null;
			CmContainer theFileContainer = null;
			string requestFile;
			bool retry = false;
			bool skipGatherOnReshow = false;
			// Repeats until PromptForRequestFile returns a name. Trace: a file container is found,
			// the file prompt returns null, so the info page is shown again with the earlier
			// answers preset. If the user had to pick the container, skipGatherOnReshow stays
			// true, the kept container skips the selection, and only the file prompt repeats.
			do
			{
				if (!retry || !skipGatherOnReshow)
				{
					var infoVm = new WizardGatherInfoVm(m_WizardManager, m_MainData, requestInfo); // preset if not null, hence sequence. e.g. redo all after "no file created" .
					SetCurrentStep(infoVm);
					requestInfo = await infoVm.WaitForUserAsync();
				}

				if (theFileContainer == null)
					theFileContainer = m_MainData.UpgradeTools.GetLocalCmActContainers(m_MainData.LicenseManager, AutoCreate.FileContainer).SingleOrDefault();

				if (theFileContainer == null)
				{
					theFileContainer = await SelectLicenseContainerAsync(false, LicenseKind.Software);
					skipGatherOnReshow = true;
				}

				requestFile = m_MainData.PromptForRequestFile(theFileContainer);
				retry = requestFile == null;
			} while (retry);

			// The request is sent together with the file of old licenses.
			requestInfo.FileToInclude = m_MainData.UpgradeTools.DalrirexOldLicensesFile;
			if (!await CreateAnyLicenseRequestAsync(theFileContainer, requestInfo, requestFile))
				return true;
			m_MainData.UpgradeTools.SetUpgradeInProgress();

			var sendPage = new WizardSendFileVm(m_WizardManager);
			SetCurrentStep(sendPage);
			await sendPage.WaitForUserAsync();

			return true;
		}

		/// <summary>
		/// The chosen container may be replaced by HandleContainerAutoCreation before the request
		/// is written, so only the container returned from that call is used. Both calls run on a
		/// worker thread. Any exception shows an error on the action page and waits for the user to
		/// close it, then returns false.
		/// </summary>
		protected async Task<bool> CreateAnyLicenseRequestAsync(CmContainer fileContainerOrDongle, AdditionalLicenseInfo requestInfo,
			string incaReqFileName)
		{
			var chosenCmContainer = fileContainerOrDongle;
			LongAction action = new CreateLicenseRequestAction();
			var performPage = new WizardPerformAction(m_WizardManager, m_MainData, action);
			SetCurrentStep(performPage);

			try
			{
				performPage.IsBusy = true; // This removes the rest of the UI from view and prevents early closing of the window.
				await Task.Run(() =>
				{
					chosenCmContainer = m_MainData.HandleContainerAutoCreation(chosenCmContainer, requestInfo);
					m_MainData.CreateLicenseRequest(chosenCmContainer, requestInfo, incaReqFileName);
				});

				performPage.SetActionSucceeded();
				return true;
			}
			catch (Exception exception)
			{
				performPage.SetActionFailed(exception);
				performPage.SetError(string.Format(Properties.Resources.ProblemCreatingRequest, exception.Message));
				await performPage.WaitForCloseAsync();

				return false;
			}
		}

		/// <summary>
		/// Same pattern as CreateAnyLicenseRequestAsync: packaging runs on a worker thread, success
		/// is marked on the page, and a failure shows the error, waits for the page to close and
		/// returns false.
		/// </summary>
		public async Task<bool> CreateDongleUpgradeRequestAsync(DongleUpgradeDetails dongleUpgrade, string incaReqFileName)
		{
			LongAction action = new CreateDongleUpgradeRequestAction();
			var performPage = new WizardPerformAction(m_WizardManager, m_MainData, action);
			SetCurrentStep(performPage);

			try
			{
				performPage.IsBusy = true; // This removes the rest of the UI from view and prevents early closing of the window.
				await Task.Run(() =>
				{
					m_MainData.PackageDongleUpdateRequest(dongleUpgrade, incaReqFileName);
				});

				performPage.SetActionSucceeded();
				return true;
			}
			catch (Exception exception)
			{
				performPage.SetActionFailed(exception);
				performPage.SetError(string.Format(Properties.Resources.ProblemCreatingRequest, exception.Message));
				await performPage.WaitForCloseAsync();

				return false;
			}
		}

		/// <summary>
		/// Each accepted step stores its result in m_MainData.DongleUpgrade. That record is filled
		/// in this order: details of the old dongle, then either a shipping address or the new
		/// dongle, then additional info and the request file. Only after that is the request
		/// packaged and the upgrade marked as started for the serial being upgraded.
		/// </summary>
		public async Task<bool> OfferDongleUpgradeAsync(IList<string> upgradableDongles)
		{
			var proposeVm = new WizardProposeDongleUpgradeVm(m_WizardManager, m_MainData, upgradableDongles);
			SetCurrentStep(proposeVm);

			var upgradeSuggestionAccepted = await proposeVm.WaitForUserAsync();
			if (!upgradeSuggestionAccepted) return false;


			var selectOldDongleVm = new WizardSelectOldDongleVm(m_WizardManager, m_MainData, upgradableDongles);
			SetCurrentStep(selectOldDongleVm);
			DongleUpgradeDetails upgradeDetails = await selectOldDongleVm.WaitForUserAsync();
			m_MainData.DongleUpgrade = upgradeDetails;


			var verifyRequestVm = new WizardVerifyDongleRequestVm(m_WizardManager, m_MainData);
			SetCurrentStep(verifyRequestVm);
			var requestVerified = await verifyRequestVm.WaitForUserAsync();
			// Only an explicit true continues. Any other result abandons the upgrade and returns
			// false.
			if (requestVerified != true) return false;
			AdditionalLicenseInfo requestInfo = new AdditionalLicenseInfo();

			var queryDongleVm = new WizardQueryNewDongleVm(m_WizardManager, m_MainData);
			SetCurrentStep(queryDongleVm);
			// A false answer means no new dongle is at hand, so a shipping address is collected
			// and its name and company preset the info page. Otherwise the user plugs in and
			// selects the new dongle.
			if (!await queryDongleVm.WaitForUserAsync())
			{
				var shipmentInfoVm = new WizardGatherShipmentInfoVm(m_WizardManager, m_MainData);
				SetCurrentStep(shipmentInfoVm);

				var shipmentInfo = await shipmentInfoVm.WaitForUserAsync();
				m_MainData.DongleUpgrade.ShippingAddress = shipmentInfo;

				requestInfo.Name = shipmentInfo.Name;
				requestInfo.Company = shipmentInfo.Company;
			}
			else
			{
				var dongle = await PlugInAndSelectDongleAsync();
				m_MainData.DongleUpgrade.NewDongle = dongle;
			}

			var infoVm = new WizardGatherInfoVm(m_WizardManager, m_MainData, requestInfo); 
			SetCurrentStep(infoVm);
			requestInfo = await infoVm.WaitForUserAsync();

			m_MainData.DongleUpgrade.AdditionalInfo = requestInfo;

			var promptRequestFileVm = new WizardPromptDongleRequestFile(m_WizardManager, m_MainData);
			SetCurrentStep(promptRequestFileVm);
			var requestFile = await promptRequestFileVm.WaitForUserAsync();

			m_MainData.DongleUpgrade.RequestFile = requestFile;

			if (!await CreateDongleUpgradeRequestAsync(upgradeDetails, requestFile))
				return false;
			m_MainData.DongleUpgradeTools.SetUpgradeStarted(m_MainData.DongleUpgrade.SerialToUpgrade);

			var dongleRequestWhatsNextVm = new WizardDongleRequestWhatsNext(m_WizardManager, m_MainData);
			SetCurrentStep(dongleRequestWhatsNextVm);
			await dongleRequestWhatsNextVm.WaitForUserAsync();

			return true;
		}
		
		/// <summary>
		/// The file itself decides the route. A dongle upgrade file goes through the old and new
		/// dongle steps. Any other file is applied directly.
		/// </summary>
		public async Task ImportAnyLicenseUpdate(string licenseFile)
		{
			if (m_MainData.DongleUpgradeTools.IsDongleUpgrade(licenseFile)) // The check would better done here instead of wading it "up", but the step of finding out the kind must be performed in any case
				await ImportDongleUpgradeAsync(licenseFile);
			else
				await ImportLicenseUpdateWithoutOldDongleAsync(licenseFile);
		}

		/// <summary>
		/// Returns false only if the user declines to continue. Once the import page has run, the
		/// result is true whatever the import produced.
		/// </summary>
		public async Task<bool> OfferResumeUpgrade()
		{
			var questionVm = new WizardWelcomeUpgradingVm(m_WizardManager, m_MainData);
			SetCurrentStep(questionVm);
			if (!await questionVm.WaitForUserAsync())
				return false;

			var importUpgradeFileVm = new WizardImportLicenseVm(m_WizardManager, m_MainData);
			SetCurrentStep(importUpgradeFileVm);
			var upgradeFileName = await importUpgradeFileVm.WaitForFileNameAsync();

			await ImportAnyLicenseUpdate(upgradeFileName);

			return true;
		}

		#endregion

		private async Task<bool> ShowMainMenuAsync()
		{
			// A fresh MainData replaces the current one on every menu visit. The menu therefore
			// works on newly created state, not on the instance passed to the constructor.
			ResetMainData(new MainData());
			var menuPage = new WizardMenuVm(m_WizardManager, m_MainData);
			SetCurrentStep(menuPage);

			// An enum value that has no case here throws ArgumentOutOfRangeException.
			MainActions nextStep = await menuPage.WaitForUserSelectionAsync();
			switch (nextStep)
			{
				case MainActions.ViewLicenses:
					await ShowLicensesAsync();
					return false;

				case MainActions.CreateRequest:
					await SelectContainerCreateLicenseRequestAsync();
					return true;

				case MainActions.ImportLicense:
					await SelectAndApplyUpdateFileAsync();
					return true;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Licenses are loaded on a worker thread while the action page is busy. If loading fails,
		/// the error is shown and the method returns without showing the licenses page.
		/// </summary>
		protected async Task ShowLicensesAsync()
		{
			LongAction action = new ScanLicensesAction();
			var performPage = new WizardPerformAction(m_WizardManager, m_MainData, action);
			SetCurrentStep(performPage);

			IReadOnlyList<LicenseVm> allLicenses = null;
			try
			{
				performPage.IsBusy = true; // This removes the rest of the UI from view and prevents early closing of the window.
				allLicenses = await Task.Run(() => LoadLicenses());

				performPage.SetActionSucceeded();
			}
			catch(Exception exception)
			{
				performPage.SetActionFailed(exception);
				performPage.SetError(string.Format(Properties.Resources.ProblemReadingUpdate, exception.Message));
				await performPage.WaitForCloseAsync();

				return;
			}

			var licensesPage = new WizardLicensesVm(m_WizardManager, m_MainData, allLicenses);
			SetCurrentStep(licensesPage);
			await licensesPage.WaitForUserAsync();
		}

		/// <summary>
		/// Returns a view model of all licenses in all containers.
		/// </summary>
		/// <returns></returns>
		private IReadOnlyList<LicenseVm> LoadLicenses()
		{
			// Each CmLicense is wrapped in its own view model. An empty array gives an empty list.
			CmLicense[] licenses = m_MainData.LicenseManager.ListAllLicenses(true, true, null);

			List<LicenseVm> licenseVms =new List<LicenseVm>();
			foreach (var license in licenses)
			{
				LicenseVm vm = new LicenseVmFromCmLicense(license);
				licenseVms.Add(vm);
			}

			return licenseVms;
		}

		#region License Request Methods

		protected async Task<bool> SelectContainerCreateLicenseRequestAsync()
		{
			var infoVm = new WizardGatherInfoVm(m_WizardManager, m_MainData, null);
			SetCurrentStep(infoVm);
			var requestInfo = await infoVm.WaitForUserAsync();

			// Beginning of sequence
			bool noReqFile = true;
			CmContainer chosenCmContainer = null;
			string fileName = null;
			// Both the container selection and the file prompt repeat until a non-empty file name
			// is returned. A cancelled prompt therefore returns the user to container selection.
			while (noReqFile || chosenCmContainer == null)
			{
				chosenCmContainer = await SelectLicenseContainerAsync(false, LicenseKind.Software | LicenseKind.Dongle);
				fileName = m_MainData.PromptForRequestFile(chosenCmContainer);
				noReqFile = string.IsNullOrEmpty(fileName);		// So at least the chosenCmContainer won't be null
			}

			if (! await CreateAnyLicenseRequestAsync(chosenCmContainer, requestInfo, fileName))
				return false;

			var sendPage = new WizardSendFileVm(m_WizardManager);
			SetCurrentStep(sendPage);
			await sendPage.WaitForUserAsync();

			return true;
		}
		#endregion

		#region License Import
		
		protected async Task SelectAndApplyUpdateFileAsync()
		{
			var importPage = new WizardImportLicenseVm(m_WizardManager, m_MainData);
			SetCurrentStep(importPage);
			var filename = await importPage.WaitForFileNameAsync();

			await ImportAnyLicenseUpdate(filename);
		}

		#endregion

		public async Task<CmContainer> SelectLicenseContainerAsync(bool onlyShowExisting, LicenseKind availableKinds, string text = null)
		{
			var visualizeLicenses = new WizardContainersVm(m_WizardManager, m_MainData, onlyShowExisting, availableKinds, text);
			SetCurrentStep(visualizeLicenses);
			return await visualizeLicenses.WaitForUserAsync();
		}

		public async Task<CmContainer> PlugInAndSelectDongleAsync()
		{
			var donglePage = new WizardDonglesVm(m_WizardManager, m_MainData);
			SetCurrentStep(donglePage);
			return await donglePage.WaitForDongleAsync();
		}

		protected async Task ImportFromCommandLineAsync(string fileNameToImport)
		{
			var importFromArgsPage = new WizardImportFromCommandLineVm(m_WizardManager, m_MainData, fileNameToImport);
			SetCurrentStep(importFromArgsPage);
			await importFromArgsPage.WaitForUserAsync();
			await ImportAnyLicenseUpdate(fileNameToImport);
		}


		/// <summary>
		/// Packs the two out values and the log entries into one tuple, so the inspect page can
		/// call it as a single-argument callback.
		/// </summary>
		protected Tuple<IList<DongleLicenseVm>, string, DateTime?> CollectOldDongleInfo(IErrorDisplay errorDisplay, string fileName)
		{
			string dongleSerial;
			DateTime? expectedExpirationDate;
			var info = m_MainData.GetOldDongleLogEntries(fileName, errorDisplay, out dongleSerial, out expectedExpirationDate);
			return new Tuple<IList<DongleLicenseVm>, string, DateTime?>(info, dongleSerial, expectedExpirationDate);
		}

		protected async Task<bool> ImportDongleUpgradeAsync(string fileNameToImport)
		{
			// A relative name, as passed on the command line, is resolved against the current
			// directory. Every later page then gets the same absolute path.
			if (!Path.IsPathRooted(fileNameToImport))
			{
				fileNameToImport = Path.Combine(Directory.GetCurrentDirectory(), fileNameToImport);
			}


			// Step: Was the dongle upgrade file written for the right dongle?
			var inspectV2CLicences = new WizardInspectDongleUpgrade(m_WizardManager, m_MainData, fileNameToImport, errorDisplay => CollectOldDongleInfo(errorDisplay, fileNameToImport));
			SetCurrentStep(inspectV2CLicences);
			(string oldDongleSerial, DateTime? oldDongleExpiration) = await inspectV2CLicences.GetOldDonglePreviewAsync();


			// Step: List the new licences
			var inspectLicenses = new WizardInspectNewUpgradeLicenses(m_WizardManager, m_MainData, fileNameToImport);
			SetCurrentStep(inspectLicenses);
			await inspectLicenses.WaitForUserAsync();


			// Step: Do the licences on the old dongle - improve and apply
			var updateOldDongle = new WizardApplyOldDongleUpdate(m_WizardManager, m_MainData, fileNameToImport, oldDongleSerial, oldDongleExpiration);
			SetCurrentStep(updateOldDongle);
			await updateOldDongle.WaitForUserAsync();

			// Step: Unplug the old dongle - and do the licenses in the NEW dongle 
			var preparePage = new WizardPrepareNewDongleUpdate(m_WizardManager, m_MainData, fileNameToImport);
			SetCurrentStep(preparePage);
			await preparePage.WaitForUserAsync();

			// If applying to the new dongle fails, the method returns false, and the upgrade is
			// then not marked as done.
			if (!await ApplyNewDongleUpgradeAsync(fileNameToImport))
				return false;

			// Step: (Re) plug the OLD dongle and do the last hoop - notify that everything shall be ready right now
			// (we no longer need a specific serial for the target, the information is part of the V2C file)
			m_MainData.DongleUpgradeTools.SetUpgradeDone(oldDongleSerial, "Dongle upgrade completed successfully");
			var finishedPage = new WizardUpgradeFinishedVm(m_WizardManager, oldDongleExpiration);
			SetCurrentStep(finishedPage);
			await finishedPage.WaitForUserAsync();

			return true;
		}

		protected async Task<bool> ImportLicenseUpdateWithoutOldDongleAsync(string fileNameToImport)
		{
			if (!Path.IsPathRooted(fileNameToImport))
			{
				fileNameToImport = Path.Combine(Directory.GetCurrentDirectory(), fileNameToImport);
			}


			// Step: List the licences in the update file and ask for confirmation
			var inspectLicenses = new WizardInspectLicensesToImport(m_WizardManager, m_MainData, fileNameToImport);
			SetCurrentStep(inspectLicenses);
			await inspectLicenses.WaitForUserAsync();

			// Step: Apply the update file
			if (!await ApplyLicenseUpdateAsync(fileNameToImport))
				return false;

			// Step: Do a download "ack" if necessary
			var upgradeTools = m_MainData.UpgradeTools;
			// Only a software target whose upgrade has started but is not yet done gets the
			// completion mark. Dongle or finished upgrades are left as they are.
			var targetKind = upgradeTools.GuessTargetKind(fileNameToImport);

			if (targetKind == LicenseKind.Software && upgradeTools.IsUpgradeStarted() && !upgradeTools.IsUpgradeDone())
				upgradeTools.SetUpgradeDone("License update imported successfully");

			// Step: Show message "All done"
			var finishedPage = new WizardImportFinishedVm(m_WizardManager);
			SetCurrentStep(finishedPage);
			await finishedPage.WaitForUserAsync();

			return true;
		}

		#region Helpers


		/// <summary>
		/// Ends the whole WPF application, not just this wizard.
		/// </summary>
		public void Close()
		{
			System.Windows.Application.Current.Shutdown();
		}
		protected void SetCurrentStep(WizardBaseVm step)
		{
			m_WizardManager.DispatchCurrentStepChange(step);
		}

		/// <summary>
		/// False means the runtime is already installed. Null means no local installer was found,
		/// download instructions were shown and the application is shutting down. True means the
		/// install page was shown after the start page.
		/// </summary>
		protected async Task<bool?> EnsureCodeMeterRuntimeAsync()
		{
			if (m_MainData.IsCodeMeterRuntimeInstalled())
				return false;

			await ShowStartAsync();

			var installerFileName = m_MainData.GetLocalCodeMeterInstaller();
			if (installerFileName == null)
			{
				await ShowDownloadInstructionsAsync();
				Close();
				return null;
			}

			var installPage = new WizardInstallRuntimeVm(m_WizardManager, m_MainData, installerFileName);
			SetCurrentStep(installPage);
			await installPage.WaitForUserAsync();
			return true;
		}

		private async Task ShowDownloadInstructionsAsync()
		{
			var downloadPage = new WizardDownloadRuntimeVm(m_WizardManager);
			SetCurrentStep(downloadPage);
			await downloadPage.WaitForUserAsync();
		}

		/// <summary>
		/// Returns true when no certificate is missing or the user skips. It returns false after
		/// installing or listing certificates, so the caller checks again.
		/// </summary>
		private async Task<bool> ShowCertificatesAsync()
		{
			var checker = new CertificateChecker();
			checker.CollectRequiredCertificateData(MainData.GetCurrentVersion());
			checker.VerifyCertificates();

			if (checker.Missing.Count == 0)
			{
				return true;
			}

			var certPage = new WizardCertificatesVm(m_WizardManager, m_MainData, checker);
			SetCurrentStep(certPage);
			switch (await certPage.WaitForUserSelectionAsync())
			{
				case CertActions.InstallCerts:
					await InstallCertificatesAsync(checker);
					return false;

				case CertActions.ShowCerts:
					await ShowCertificateDownloadsAsync(checker);
					return false;

				case CertActions.SkipCerts:
					return true;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Runs synchronously on the calling thread and waits until the installer process exits,
		/// then returns a completed task. The arguments list each missing certificate as its store
		/// code followed by its quoted path, for example &lt;code&gt; "&lt;path&gt;" &lt;code&gt;
		/// "&lt;path&gt;".
		/// </summary>
		private Task InstallCertificatesAsync(CertificateChecker cert)
		{
			if (cert.Missing.Count == 0)
			{
				return Task.CompletedTask;
			}
			// The installer is expected next to the entry assembly.
			var currentLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			var setupLocation = Path.Combine(currentLocation, "CertInstaller.exe");

			string certFileNames =
				string.Join(" ", cert.Missing.Select(c => c.CertStore.Code + " \"" + c.FilePath + "\""));
			using (var p = new System.Diagnostics.Process())
			{
				p.StartInfo.FileName = setupLocation;
				p.StartInfo.Arguments = certFileNames;
				p.StartInfo.UseShellExecute = true;
				p.StartInfo.CreateNoWindow = true;
				if (p.Start())
				{
					p.WaitForExit();
				}
			}

			return Task.CompletedTask;
		}

		private async Task ShowCertificateDownloadsAsync(CertificateChecker cert)
		{
			if (cert.Missing.Count == 0)
			{
				return;
			}

			var downloadPage = new WizardCertificateDownloadsVm(m_WizardManager, m_MainData, cert);
			SetCurrentStep(downloadPage);
			await downloadPage.WaitForUserSelectionAsync();
		}

		protected async Task ShowStartAsync()
		{
			if (SkipStartPage)
			{
				return;
			}
			var startPage= new WizardStartVm(m_WizardManager, m_MainData);
			SetCurrentStep(startPage);
			await startPage.WaitForUserAsync();

			// Persist new value ...
			SkipStartPage = startPage.HideNextTime;
		}
		#endregion

		#region Busy indcator

		/// <summary>
		/// Shows the wait cursor while busy. Null leaves the default cursor.
		/// </summary>
		public Cursor Cursor
		{
			get
			{
				if (IsBusy)
					return Cursors.Wait;

				return null;
			}
		}

		public bool IsBusy
		{
			get
			{
				return m_IsBusy;
			}

			set
			{
				// On a real change, Cursor is re-raised because it depends on IsBusy, and
				// IsBusyChanged is then raised with the new value.
				if (SetProperty(ref m_IsBusy, value))
				{
					OnPropertyChanged(nameof(Cursor));
					OnIsBusyChanged(value);
				}
			}
		}

		public event EventHandler<BusyChangedEventArgs> IsBusyChanged;

		#endregion

		#region applying licences

		/// <summary>
		/// Writes the upgrade file's licenses to the new dongle on a worker thread. A failure shows
		/// the error, waits for the page to close and returns false.
		/// </summary>
		public async Task<bool> ApplyNewDongleUpgradeAsync(string licenseUpdateFile)
		{
			LongAction action = new ApplyNewDongleUpgradeAction();
			var performPage = new WizardPerformAction(m_WizardManager, m_MainData, action);
			SetCurrentStep(performPage);

			try
			{
				performPage.IsBusy = true; // This removes the rest of the UI from view and prevents early closing of the window.
				await Task.Run(() =>
				{
					m_MainData.ImportLicensesFromFile(licenseUpdateFile);
				});

				performPage.SetActionSucceeded();
				return true;
			}
			catch (Exception exception)
			{
				performPage.SetActionFailed(exception);
				performPage.SetError(string.Format(Properties.Resources.ProblemReadingUpdate, exception.Message));
				await performPage.WaitForCloseAsync();

				return false;
			}
		}


		/// <summary>
		/// Same import call as ApplyNewDongleUpgradeAsync, but shown as a plain license update
		/// action.
		/// </summary>
		public async Task<bool> ApplyLicenseUpdateAsync(string licenseUpdateFile)
		{
			LongAction action = new ImportLicenseUpdateAction();
			var performPage = new WizardPerformAction(m_WizardManager, m_MainData, action);
			SetCurrentStep(performPage);

			try
			{
				performPage.IsBusy = true; // This removes the rest of the UI from view and prevents early closing of the window.
				await Task.Run(() =>
				{
					m_MainData.ImportLicensesFromFile(licenseUpdateFile);
				});

				performPage.SetActionSucceeded();
				return true;
			}
			catch (Exception exception)
			{
				performPage.SetActionFailed(exception);
				performPage.SetError(string.Format(Properties.Resources.ProblemReadingUpdate, exception.Message));
				await performPage.WaitForCloseAsync();

				return false;
			}
		}

		#endregion

		protected virtual void OnIsBusyChanged(bool newIsBusy)
		{
			// The handler is copied to a local first, so one that is removed after the null check
			// is still not invoked as null.
			var handler = IsBusyChanged;
			if (handler != null)
				handler(this, new BusyChangedEventArgs { NewIsBusy = newIsBusy });
		}

		private void StepChangedHandler(object sender, EventArgs e)
		{
			StepChangedHandler();
		}

		/// <summary>
		/// Mirrors the manager's current step into Content, so every step dispatched through
		/// SetCurrentStep reaches the view.
		/// </summary>
		private void StepChangedHandler()
		{
			Content = m_WizardManager.CurrentStep;
		}
	}
}
