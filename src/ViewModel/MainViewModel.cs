/*
 * Drives the main window's sign-in, search, shortlist and download workflow. Sign-in tries a list
 * of address variants built from the chosen site, using either username and password or an
 * identity-provider token; on success the view model loads the full set of search criteria,
 * prefixes every dropdown with a placeholder entry and selects those placeholders. Choosing a
 * parent dropdown value rebuilds its child list, and a search turns every non-placeholder
 * selection into query parameters. Picking results fills a shortlist, and copying downloads
 * missing or outdated files into the local library and copies them into the search-results folder.
 * Searching and copying share one cancellation source, and starting either one cancels whatever
 * the other had running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using ICON_BIM_Desktop.Common;
using ICON_BIM_Desktop.Constants;
using ICON_BIM_Desktop.Model;
using ICON_BIM_Desktop.Web;
using ICON_BIM_Desktop.Services;
using Microsoft.Identity.Client;
using System.Security.Claims;
using System.Xml.Linq;

namespace ICON_BIM_Desktop.ViewModel
{
    /// <summary>
    /// View model bound to the main window. Each property setter raises a change notification by
    /// name, so a renamed property must also have its notification string renamed, or the bindings
    /// stop updating.
    /// </summary>
    public class MainViewModel : IconViewModelBase
    {
        #region Fields

        /// <summary>
        /// Static, so every instance shares the one service object, and each new MainViewModel
        /// replaces it.
        /// </summary>
        private static WebServices ws;
        /// <summary>
        /// One cancellation source is shared by searching and copying, so a cancel from either
        /// panel reaches whichever operation currently holds the token.
        /// </summary>
        private CancellationTokenSource cts;
        private bool loginVisibility = true;
        private bool progressVisibility;
        private bool indeterminateProgressVisibility;
        private bool isLoggingIn;
        private bool isUnauthorised;
        private string email = string.Empty;
        private string password = string.Empty;
        private string site = string.Empty;
        private bool rememberIsChecked = true;
        /// <summary>
        /// Set when a sign-in attempt starts and used afterwards to enforce a minimum time on
        /// screen for the "Signing in..." status.
        /// </summary>
        private DateTime signInStart = DateTime.MinValue;
        private string signInStatusText = string.Empty;
        private string feedbackFormUrl = string.Empty;
        private RelayCommand signInCommand;
        private RelayCommand signInCompanyCommand;
        private RelayCommand searchCommand;
        private RelayCommand<Item> removeItem;
        private RelayCommand copyCommand;
        private RelayCommand clearShortlistCommand;
        private RelayCommand resetCriteriaCommand;
        private RelayCommand<FileType> selectAllCommand;
        private RelayCommand showLocalFolderCommand;
        private RelayCommand selectAllResultsCommand;
        private RelayCommand cancelSearchCommand;
        private RelayCommand cancelCopyCommand;
        /// <summary>
        /// Switches between "Results" and "Results: " depending on whether the last search returned
        /// any items.
        /// </summary>
        private string resultsHeader = "Results";
        private string progressText = string.Empty;
        private int progressValue;
        private int progressMaxValue;
        private FullSearch fullSearch;
        private ClassificationPrimary selectedPrimaryClass;
        private ClassificationSecondary selectedSecondaryClass;
        private ClassificationTertiary selectedTertiaryClass;
        private DepartmentCode selectedDepartmentCode;
        private Department selectedDepartment;
        private RoomDatasheet selectedRoomDatasheet;
        private DisciplineType selectedDisciplineType;
        private Discipline selectedDiscipline;
        private Package selectedPackage;
        private Series selectedSeries;
        private string keyword;
        private Supplier selectedSupplier;
        private Format selectedFormat;
        /// <summary>
        /// Holds the display names of files whose download failed in the last copy run; it is
        /// replaced as a whole rather than changed in place.
        /// </summary>
        private List<string> errorList = new List<string>();
        private string cancelCloseButtonText = "Cancel";
        private string resultsDefaultText = "Select some criteria to begin searching";
        private string shortlistDefaultText = "Build your shortlist from the search results window";

        private ObservableCollection<ClassificationSecondary> secondaryClasses = new ObservableCollection<ClassificationSecondary>();
        private ObservableCollection<ClassificationTertiary> tertiaryClasses = new ObservableCollection<ClassificationTertiary>();
        private ObservableCollection<RoomDatasheet> roomDatasheets = new ObservableCollection<RoomDatasheet>();
        private ObservableCollection<Department> departments = new ObservableCollection<Department>();
        private ObservableCollection<Discipline> disciplines = new ObservableCollection<Discipline>();
        private ObservableCollection<Series> series = new ObservableCollection<Series>();
        /// <summary>
        /// Starts at the current moment, and every search sends it as its Date parameter.
        /// </summary>
        private DateTime selectedDate = DateTime.Now;
        private Items results = new Items();
        private Item selectedResult;
        /// <summary>
        /// Created with a non-null list because the shortlist methods read ItemsList without
        /// checking it for null.
        /// </summary>
        private Items shortlist = new Items { ItemsList = new ObservableCollection<Item>() };

        #endregion

        #region C-Tor

        public MainViewModel()
        {
            // Runs before the web service is created, so LoadSettings can only use the settings
            // store and the settings view model, not the web service.
            LoadSettings();
            ws = new WebServices();
        }

        #endregion

        #region Properties

        public CancellationTokenSource CTS
        {
            get => cts;
            set
            {
                // Replacing the source cancels the previous one first. Assigning a new source at
                // the start of DoSearch or CopyResults therefore stops any search or copy still
                // running on the old token.
                cts?.Cancel();
                cts = value;
            }
        }

        #region Login properties

        public bool LoginVisibility
        {
            get { return loginVisibility; }
            set
            {
                // Notifies only when the value really changes, so re-assigning the same value
                // triggers no rebinding. Most setters in this class follow the same pattern.
                if (value != loginVisibility)
                {
                    loginVisibility = value;
                    NotifyPropertyChanged("LoginVisibility");
                }
            }
        }

        public bool ProgressVisibility
        {
            get { return progressVisibility; }
            set
            {
                // Unlike most setters here, this one raises the notification even when the value
                // is unchanged.
                progressVisibility = value;
                NotifyPropertyChanged("ProgressVisibility");
            }
        }

        public bool IndeterminateProgressVisibility
        {
            get { return indeterminateProgressVisibility; }
            set
            {
                if (value != indeterminateProgressVisibility)
                {
                    indeterminateProgressVisibility = value;
                    NotifyPropertyChanged("IndeterminateProgressVisibility");
                }
            }
        }

        public bool IsLoggingIn
        {
            get { return isLoggingIn; }
            set
            {
                if (value != isLoggingIn)
                {
                    isLoggingIn = value;
                    NotifyPropertyChanged("IsLoggingIn");
                }
            }
        }

        public bool IsUnauthorised
        {
            get { return isUnauthorised; }
            set
            {
                if (value != isUnauthorised)
                {
                    isUnauthorised = value;
                    NotifyPropertyChanged("IsUnauthorised");
                }
            }
        }

        public string Email
        {
            get { return email; }
            set
            {
                if (value != email)
                {
                    email = value;
                    NotifyPropertyChanged("Email");
                }
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                if (value != password)
                {
                    password = value;
                    NotifyPropertyChanged("Password");
                }
            }
        }

        public string Site
        {
            get { return site; }
            set
            {
                if (value != site)
                {
                    site = value;
                    NotifyPropertyChanged("Site");
                }
            }
        }

        public bool RememberIsChecked
        {
            get { return rememberIsChecked; }
            set
            {
                if (value != rememberIsChecked)
                {
                    rememberIsChecked = value;
                    NotifyPropertyChanged("RememberIsChecked");
                }
            }
        }

        public string SignInStatusText
        {
            get { return signInStatusText; }
            set
            {
                if (value != signInStatusText)
                {
                    signInStatusText = value;
                    NotifyPropertyChanged("SignInStatusText");
                }
            }
        }

        public string FeedbackFormUrl
        {
            get { return feedbackFormUrl; }
            set
            {
                if (value != feedbackFormUrl)
                {
                    feedbackFormUrl = value;
                    NotifyPropertyChanged("FeedbackFormUrl");
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is built on first access and cached in its field. The async lambdas start
        /// the task and return at once, so the UI thread stays responsive while the work runs.
        /// </summary>
        public RelayCommand SignInCommand => signInCommand ?? (signInCommand = new RelayCommand(async () => await SignIn()));
        public RelayCommand SignInCompanyCommand =>signInCompanyCommand ?? (signInCompanyCommand = new RelayCommand(async () => await SignInCompany()));
        public RelayCommand SearchCommand => searchCommand ?? (searchCommand = new RelayCommand(async () => await DoSearch()));
        /// <summary>
        /// Takes the clicked shortlist item as its parameter, so the view must bind the item as the
        /// command parameter.
        /// </summary>
        public RelayCommand<Item> RemoveItem => removeItem ?? (removeItem = new RelayCommand<Item>(RemoveFromShortlist));
        public RelayCommand CopyCommand => copyCommand ?? (copyCommand = new RelayCommand(async () => await CopyResults()));
        public RelayCommand ClearShortlistCommand => clearShortlistCommand ?? (clearShortlistCommand = new RelayCommand(ClearShortlist));
        public RelayCommand ResetCriteriaCommand => resetCriteriaCommand ?? (resetCriteriaCommand = new RelayCommand(ResetCriteria));
        /// <summary>
        /// Receives the file type whose checkbox changed. Only the placeholder entry has any
        /// effect, as SelectAllFileTypes shows.
        /// </summary>
        public RelayCommand<FileType> SelectAllCommand => selectAllCommand ?? (selectAllCommand = new RelayCommand<FileType>(SelectAllFileTypes));
        public RelayCommand ShowLocalFolderCommand => showLocalFolderCommand ?? (showLocalFolderCommand = new RelayCommand(ShowLocalFolder));
        public RelayCommand SelectAllResultsCommand => selectAllResultsCommand ?? (selectAllResultsCommand = new RelayCommand(SelectAllResults));
        public RelayCommand CancelSearchCommand => cancelSearchCommand ?? (cancelSearchCommand = new RelayCommand(CancelSearch));
        public RelayCommand CancelCopyCommand => cancelCopyCommand ?? (cancelCopyCommand = new RelayCommand(CancelCopy));
        #endregion

        #region Search properties

        public string ResultsHeader
        {
            get { return resultsHeader; }
            set
            {
                if (value != resultsHeader)
                {
                    resultsHeader = value;
                    NotifyPropertyChanged("ResultsHeader");
                }
            }
        }

        public string ProgressText
        {
            get { return progressText; }
            set
            {
                if (value != progressText)
                {
                    progressText = value;
                    NotifyPropertyChanged("ProgressText");
                }
            }
        }

        public int ProgressValue
        {
            get { return progressValue; }
            set
            {
                if (value != progressValue)
                {
                    progressValue = value;
                    NotifyPropertyChanged("ProgressValue");
                }
            }
        }

        public int ProgressMaxValue
        {
            get { return progressMaxValue; }
            set
            {
                if (value != progressMaxValue)
                {
                    progressMaxValue = value;
                    NotifyPropertyChanged("ProgressMaxValue");
                }
            }
        }

        public List<string> ErrorList
        {
            get { return errorList; }
            set
            {
                // Assigning a new list is the only way the view learns of new errors, because
                // adding to the existing list raises no notification.
                errorList = value;
                NotifyPropertyChanged("ErrorList");
            }
        }

        public string CancelCloseButtonText
        {
            get { return cancelCloseButtonText; }
            set
            {
                cancelCloseButtonText = value;
                NotifyPropertyChanged("CancelCloseButtonText");
            }
        }

        public string ResultsDefaultText
        {
            get { return resultsDefaultText; }
            set
            {
                resultsDefaultText = value;
                NotifyPropertyChanged("ResultsDefaultText");
            }
        }

        public string ShortlistDefaultText
        {
            get { return shortlistDefaultText; }
            set
            {
                shortlistDefaultText = value;
                NotifyPropertyChanged("ShortlistDefaultText");
            }
        }

        public FullSearch FullSearch
        {
            get { return fullSearch; }
            set
            {
                if (value != fullSearch)
                {
                    fullSearch = value;
                    NotifyPropertyChanged("FullSearch");
                }
            }
        }

        public ClassificationPrimary SelectedPrimaryClass
        {
            get { return selectedPrimaryClass; }
            set
            {
                if (value != selectedPrimaryClass)
                {
                    selectedPrimaryClass = value;
                    NotifyPropertyChanged("SelectedPrimaryClass");
                    // Rebuilds the secondary list and resets the secondary selection, which in
                    // turn resets the tertiary list. Choosing a new primary class therefore clears
                    // both lower levels.
                    SetSecondaries();
                }
            }
        }

        public ClassificationSecondary SelectedSecondaryClass
        {
            get { return selectedSecondaryClass; }
            set
            {
                if (value != selectedSecondaryClass)
                {
                    selectedSecondaryClass = value;
                    NotifyPropertyChanged("SelectedSecondaryClass");
                    // Cascades to the tertiary list so it holds only children of the newly chosen
                    // secondary class, with the placeholder selected.
                    SetTertiaries();
                }
            }
        }

        public ObservableCollection<ClassificationSecondary> SecondaryClasses
        {
            get { return secondaryClasses; }
            set
            {
                if (value != secondaryClasses)
                {
                    secondaryClasses = value;
                    NotifyPropertyChanged("SecondaryClasses");
                }
            }
        }

        public ClassificationTertiary SelectedTertiaryClass
        {
            get { return selectedTertiaryClass; }
            set
            {
                if (value != selectedTertiaryClass)
                {
                    selectedTertiaryClass = value;
                    NotifyPropertyChanged("SelectedTertiaryClass");
                }
            }
        }

        public ObservableCollection<ClassificationTertiary> TertiaryClasses
        {
            get { return tertiaryClasses; }
            set
            {
                if (value != tertiaryClasses)
                {
                    tertiaryClasses = value;
                    NotifyPropertyChanged("TertiaryClasses");
                }
            }
        }

        public DepartmentCode SelectedDepartmentCode
        {
            get { return selectedDepartmentCode; }
            set
            {
                if (value != selectedDepartmentCode)
                {
                    selectedDepartmentCode = value;
                    NotifyPropertyChanged("SelectedDepartmentCode");
                    // Rebuilds the department list for the chosen code. The new department
                    // selection then cascades on to the room datasheets.
                    SetDepartments();
                }
            }
        }

        public Department SelectedDepartment
        {
            get { return selectedDepartment; }
            set
            {
                if (value != selectedDepartment)
                {
                    selectedDepartment = value;
                    NotifyPropertyChanged("SelectedDepartment");
                    // Refreshes the room datasheet list to those whose departmentid matches this
                    // department's id.
                    SetRoomDatasheets();
                }
            }
        }

        public RoomDatasheet SelectedRoomDatasheet
        {
            get { return selectedRoomDatasheet; }
            set
            {
                if (value != selectedRoomDatasheet)
                {
                    selectedRoomDatasheet = value;
                    NotifyPropertyChanged("SelectedRoomDatasheet");
                }
            }
        }

        public ObservableCollection<RoomDatasheet> RoomDatasheets
        {
            get { return roomDatasheets; }
            set
            {
                if (value != roomDatasheets)
                {
                    roomDatasheets = value;
                    NotifyPropertyChanged("RoomDatasheets");
                }
            }
        }

        public ObservableCollection<Department> Departments
        {
            get { return departments; }
            set
            {
                if (value != departments)
                {
                    departments = value;
                    NotifyPropertyChanged("Departments");
                }
            }
        }

        public DisciplineType  SelectedDisciplineType
        {
            get { return selectedDisciplineType; }
            set
            {
                if (value != selectedDisciplineType)
                {
                    selectedDisciplineType = value;
                    NotifyPropertyChanged("SelectedDisciplineType");
                    // Replaces the discipline list with the chosen type's disciplines and selects
                    // the placeholder.
                    SetDisciplines();
                }
            }
        }

        public Discipline SelectedDiscipline
        {
            get { return selectedDiscipline; }
            set
            {
                if (value != selectedDiscipline)
                {
                    selectedDiscipline = value;
                    NotifyPropertyChanged("SelectedDiscipline");
                }
            }
        }

        public ObservableCollection<Discipline> Disciplines
        {
            get { return disciplines; }
            set
            {
                if (value != disciplines)
                {
                    disciplines = value;
                    NotifyPropertyChanged("Disciplines");
                }
            }
        }

        public Package SelectedPackage
        {
            get { return selectedPackage; }
            set
            {
                if (value != selectedPackage)
                {
                    selectedPackage = value;
                    NotifyPropertyChanged("SelectedPackage");
                    // Replaces the series list with the chosen package's series and selects the
                    // placeholder.
                    SetSeries();
                }
            }
        }

        public Series SelectedSeries
        {
            get { return selectedSeries; }
            set
            {
                if (value != selectedSeries)
                {
                    selectedSeries = value;
                    NotifyPropertyChanged("SelectedSeries");
                }
            }
        }

        public ObservableCollection<Series> Series
        {
            get { return series; }
            set
            {
                if (value != series)
                {
                    series = value;
                    NotifyPropertyChanged("Series");
                }
            }
        }

        public string Keyword
        {
            get { return keyword; }
            set
            {
                if (value != keyword)
                {
                    keyword = value;
                    NotifyPropertyChanged("Keyword");
                }
            }
        }

        public Supplier SelectedSupplier
        {
            get { return selectedSupplier; }
            set
            {
                if (value != selectedSupplier)
                {
                    selectedSupplier = value;
                    NotifyPropertyChanged("SelectedSupplier");
                }
            }
        }

        public Format SelectedFormat
        {
            get { return selectedFormat; }
            set
            {
                if (value != selectedFormat)
                {
                    selectedFormat = value;
                    NotifyPropertyChanged("SelectedFormat");
                }
            }
        }

        public DateTime SelectedDate
        {
            get { return selectedDate; }
            set
            {
                if (value != selectedDate)
                {
                    selectedDate = value;
                    NotifyPropertyChanged("SelectedDate");
                }
            }
        }

        public Items Results
        {
            get { return results; }
            set
            {
                if (value != results)
                {
                    results = value;
                    // Requires ItemsList to be non-null whenever results is non-null, because
                    // Any() is called on it. A null result set shows "No results found", just as
                    // an empty one does.
                    if (results == null || !results.ItemsList.Any())
                    {
                        ResultsDefaultText = "No results found";
                    }
                    else
                    {
                        ResultsDefaultText = string.Empty;
                    }

                    // If there is no thumbnail specified, use the placeholder image
                    if (results != null)
                    {
                        foreach (Item item in results.ItemsList)
                        {
                            if (item.thumbnail == null)
                            {
                                // Relative path to a bundled placeholder image. It is written into
                                // the item itself, so later reads of thumbnail see the placeholder
                                // and not null.
                                item.thumbnail = @"../Assets/Placeholder.png";
                            }
                        }
                    }

                    NotifyPropertyChanged("Results");
                }
            }
        }

        public Item SelectedResult
        {
            get { return selectedResult; }
            set
            {
                if (value != selectedResult)
                {
                    selectedResult = value;

                    // Selecting a result acts as "add to shortlist". An item already flagged as
                    // shortlisted is ignored, but the selection is still cleared below.
                    if (selectedResult != null)
                    {
                        if (!selectedResult.isinshortlist)
                        {
                            ShortlistDefaultText = string.Empty;

                            // The selected item must be an element of Results.ItemsList. Otherwise
                            // IndexOf returns -1 and the indexer throws.
                            int index = Results.ItemsList.IndexOf(selectedResult);
                            Item item = Results.ItemsList[index];
                            item.isinshortlist = true;

                            // In order to update the results popup, the results list must be changed
                            Results.ItemsList[index] = item;
                            Results.ItemsList.RemoveAt(index);
                            Results.ItemsList.Insert(index, item);

                            Shortlist.ItemsList.Add(selectedResult);

                            NotifyPropertyChanged("Shortlist");
                            NotifyPropertyChanged("Results");
                        }
                        // Clearing the selection from inside its own setter re-enters the setter
                        // with null, which only sets the field and notifies. This lets the same
                        // row be clicked again and keeps the list from showing a lasting
                        // selection.
                        SelectedResult = null;
                    }

                    // By the time this runs the nested assignment has already set the field back
                    // to null, so bindings read null.
                    NotifyPropertyChanged("SelectedResult");
                }
            }
        }

        public Items Shortlist
        {
            get { return shortlist; }
            set
            {
                if (value != shortlist)
                {
                    shortlist = value;

                    // Clears the empty-shortlist hint when the new shortlist has entries. An empty
                    // shortlist leaves the current hint text as it is.
                    if (shortlist.ItemsList.Any())
                    {
                        ShortlistDefaultText = string.Empty;
                    }

                    NotifyPropertyChanged("Shortlist");
                }
            }
        }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Loads the user settings to populate login details and check local library
        /// </summary>
        public bool LoadSettings()
        {
            // Reads the stored login details and library folders. It returns true when a non-empty
            // password was recovered, so a caller can decide whether an automatic sign-in is
            // possible.
            Properties.Settings settings = Properties.Settings.Default;
            if (settings.UpgradeRequired)
            {
                // Upgrade pulls in values saved by an earlier install of the application. The flag
                // is cleared and saved so this happens only once.
                settings.Upgrade();
                settings.UpgradeRequired = false;
                settings.Save();
            }

            Email = settings.UserEmail;
            // The stored password is kept encrypted. PostLoginSetup encrypts it with the same key,
            // and both sides must agree or decryption yields garbage or fails.
            Password = ICON_BIM_Desktop.Common.Encryption.DecryptStringAES(settings.UserPassword, "ENCRYPTION_KEY_PLACEHOLDER");
            Site = settings.UserSite;
            // If local library or search results folders are not set, prompt to set them
            if (string.IsNullOrWhiteSpace(settings.LocalLibrary) ||
                string.IsNullOrWhiteSpace(settings.SearchResults))
            {
                // Either folder being blank counts as a first run, and the settings panel opens
                // for the user to choose them.
                FirstRun();
            }
            else
            {
                try
                {
                    // CreateDirectory does nothing for a folder that already exists, so this only
                    // recreates folders that were deleted. Failures such as a bad path or missing
                    // permissions are reported, not thrown.
                    Directory.CreateDirectory(settings.LocalLibrary);
                    Directory.CreateDirectory(settings.SearchResults);
                }
                catch (Exception e)
                {
                    ShowMessageBox("Error accessing library folders:" + Environment.NewLine + e.Message);
                }
            }

            // The return value depends only on the decrypted password and not on whether the
            // folders were usable.
            return !string.IsNullOrWhiteSpace(Password);
        }

        /// <summary>
        /// Performs first time loading tasks (setting Local Library folder)
        /// </summary>
        private void FirstRun()
        {
            // Opens the settings panel by setting its visibility flag on the shared
            // SettingsViewModel instance from the IoC container.
            SimpleIoc.Default.GetInstance<SettingsViewModel>().SettingsVisibility = true;
        }

        /// <summary>
        /// Performs login using Entra ID (Azure AD) accounts.
        /// </summary>
        private async Task SignInCompany()
        {
            // IsLoggingIn is set for the whole attempt and cleared in finally, so the busy state
            // ends even when sign-in throws. A blank Site falls back to a default address, as in
            // SignIn.
            IsLoggingIn = true;
            try
            {
                // Decide which site to use (same logic as SignIn)
                string siteToUse = string.IsNullOrWhiteSpace(Site) ? "http://demo.example/" : Site;

                // Call the generic sign-in logic with company account sign-in enabled
                bool signInSuccessful = await DoSignIn(null, null, siteToUse, true);

                // Settings, criteria loading and hiding the login panel all run only after a
                // confirmed sign-in. Any exception from them is caught below and shown as the
                // status text.
                if (signInSuccessful)
                {
                    await PostLoginSetup();
                }
            }
            catch (Exception ex)
            {
                SignInStatusText = "Company sign-in failed: " + ex.Message;
            }
            finally
            {
                IsLoggingIn = false;
            }
        }

        private async Task PostLoginSetup()
        {
            // When remembering is off, the stored email, password and site are blanked out rather
            // than left over from an earlier session.
            if (RememberChecked)
            {
                Properties.Settings.Default.UserEmail = Email;
                Properties.Settings.Default.UserPassword = Encryption.EncryptStringAES(Password, "ENCRYPTION_KEY_PLACEHOLDER");
                Properties.Settings.Default.UserSite = Site;
            }
            else
            {
                Properties.Settings.Default.UserEmail = string.Empty;
                Properties.Settings.Default.UserPassword = string.Empty;
                Properties.Settings.Default.UserSite = string.Empty;
            }
            // Saving here persists whichever branch ran, including a blanked-out login.
            Properties.Settings.Default.Save();

            // AddDefaults must run before ResetCriteria. ResetCriteria reads index 0 of every
            // dropdown list, and those placeholder entries are what AddDefaults inserts. If the
            // API returns null, FullSearch stays null and ResetCriteria returns early.
            FullSearch = AddDefaults(await ICONAPI.GetFullSearch());

            ResetCriteria();

            // The login panel is hidden only after the criteria have loaded, so the search view
            // appears already populated.
            LoginVisibility = false;
            SignInStatusText = "";
        }
        private async Task SignIn()
        {
            // Password sign-in. It follows the same flow as SignInCompany but passes the typed
            // email and password and disables the token path.
            IsLoggingIn = true;
            try
            {
                string siteToUse = string.IsNullOrWhiteSpace(Site) ? "http://demo.example/" : Site;

                bool signInSuccessful = await DoSignIn(Email, Password, siteToUse, false);

                if (signInSuccessful)
                {
                    await PostLoginSetup();
                }
            }
            catch (Exception ex)
            {
                SignInStatusText = "Sign in failed: " + ex.Message;
            }
            finally
            {
                IsLoggingIn = false;
            }
        }

        /// <summary>
        /// Performs login
        /// </summary>
        private async Task<bool> DoSignIn(string username, string passwordToUse, string siteToUse, bool entra)
        {
            // Clears the unauthorised flag left by any earlier attempt. Each new attempt starts
            // from a neutral state, and a 403 can set the flag again.
            IsUnauthorised = false;
            signInStart = DateTime.Now;
            bool signedIn = false;
            SignInStatusText = "Signing in...";

            // Candidate addresses are tried in the order GetDomainsList builds them. The first one
            // that reaches a definite answer ends the loop.
            List<string> domains = GetDomainsList(siteToUse);
            string signInErrorMessage = string.Empty;

            // Entries that are not well formed absolute or relative URIs are skipped.
            foreach (string d in domains.Where(u => Uri.IsWellFormedUriString(u, UriKind.RelativeOrAbsolute)))
            {
                try
                {
                    // Points every query at the current candidate address. All API calls below go
                    // to it until the next iteration changes it.
                    Queries.SetUris(d);
                    if (entra)
                    {
                        // A site that does not use SSO cannot take a company sign-in. The loop
                        // stops with a specific message instead of trying other addresses.
                        if (!await ICONAPI.SiteUsesSSO())
                        {
                            IsLoggingIn = false;
                            signInErrorMessage = ErrorMessages.COMPANY_SIGN_IN_NOT_ENABLED;
                            break;
                        }

                        // The identity configuration is chosen from the user's site, not from the
                        // candidate address being tried.
                        var config = GarbelioIdentityConfigFactory.Get(siteToUse);
                        var authService = new EntraAuthService(config);

                        // Sign in using the identity provider
                        var authResult = await authService.SignInAsync();

                        // A null result and a failed token check both end the loop with signedIn
                        // false and no message. The user then sees the generic site or connection
                        // message.
                        if (authResult != null)
                        {
                            string idToken = authResult.IdToken;
                            var tokenValidator = new TokenValidatorService(config);
                            bool isValid = tokenValidator.ValidateToken(idToken);
                            if (!isValid)
                            {
                                break;
                            }

                            // Access user details
                            string userEmail = authResult.Account.Username;
                            // Both claims are looked up by type and come out null when absent. A
                            // null value is passed to SignInOid as it is.
                            string userOid = authResult.ClaimsPrincipal
                                .Claims
                                .FirstOrDefault(claim => claim.Type == "oid")?.Value;

                            string customerId = authResult.ClaimsPrincipal
                                .Claims
                                .FirstOrDefault(claim => claim.Type == "extension_IconCustomerID")?.Value;
                            // The server makes the final decision, using the token's username,
                            // object id and customer id.
                            signedIn = await ICONAPI.SignInOid(userEmail, userOid, customerId);
                        }
                        break;
                    }

                    // Asks the server whether this account must use company sign-in. If it must,
                    // the password path is refused with a message pointing to company sign-in.
                    bool useSSO = await ICONAPI.UserHasSSO(email);

                    if (!useSSO)
                    {
                        // A rejected password ends the loop at once, so a wrong password is not
                        // retried against the other address variants.
                        signedIn = await ICONAPI.SignIn(username, passwordToUse);
                        if(signedIn)
                            break;

                        IsLoggingIn = false;
                        signInErrorMessage = ErrorMessages.CHECK_USERNAME_PASSWORD;
                        break;
                    }
                    else
                    {
                        IsLoggingIn = false;
                        signInErrorMessage = ErrorMessages.SIGN_IN_COMPANY;
                        break;
                    }
                }
                catch (HttpRequestException) { }
                catch (FormatException) { }
                catch (HttpException e)
                {
                    // A 403 marks the account as unauthorised and exposes the feedback form
                    // address. The loop does not break, so the remaining candidates are still
                    // tried.
                    if (e.Message == "403")
                    {
                        IsUnauthorised = true;
                        signInErrorMessage = "Sign in failed.";
                        FeedbackFormUrl = Queries.Feedback.ToString();
                        IsLoggingIn = false;
                    }
                }
                catch { }
            }

            // If the whole attempt took under a second, a further full second is waited, so the
            // "Signing in..." status stays visible before the result replaces it.
            TimeSpan timeTaken = DateTime.Now - signInStart;
            if (timeTaken.TotalSeconds < 1)
            {
                await Task.Delay(1000);
            }

            if (!signedIn)
            {
                // On failure the login panel is shown again. An empty message here means no
                // candidate produced a specific error, which happens for network failures on every
                // address, a failed token check or a null token result.
                LoginVisibility = true;

                if (signInErrorMessage == string.Empty)
                {
                    signInErrorMessage = ErrorMessages.CHECK_SITE_INTERNET_CONNECTION;
                }

                SignInStatusText = signInErrorMessage;
                return false;
            }

            // Only success sets the application-wide signed-in flag. A failed attempt leaves it as
            // it was.
            App.IsSignedIn = true;
            return true;
        }

        /// <summary>
        /// Runs through and splits the String into an enumerable list of string
        /// </summary>
        /// <param name="userString">Site</param>
        /// <returns>Potentially used domains</returns>
        private static List<string> GetDomainsList(string userString)
        {
            List<string> domains = new List<string>();
            string baseDomain = userString.Trim();

            // The trailing slash is added before the prefixes are stripped, so every variant ends
            // in "/".
            if (!baseDomain.EndsWith("/"))
            {
                baseDomain += "/";
            }

            // The site exactly as entered, plus the slash, is always tried first.
            domains.Add(baseDomain);
            // Plain http is tried only for a site given as http://, so that a password meant for a
            // secure address is never sent unencrypted.
            bool plainHttpGiven = baseDomain.StartsWith("http://");

            if (baseDomain.StartsWith("http://")) { baseDomain = baseDomain.Substring(7); }
            if (baseDomain.StartsWith("https://")) { baseDomain = baseDomain.Substring(8); }
            if (baseDomain.StartsWith("www.")) { baseDomain = baseDomain.Substring(4); }

            domains.Add("https://www." + baseDomain);
            domains.Add("https://" + baseDomain);
            domains.Add("www." + baseDomain);
            if (plainHttpGiven)
            {
                domains.Add("http://" + baseDomain);
                domains.Add("http://www." + baseDomain);
            }

            return domains;
        }

        /// <summary>
        /// Adds the 'Please select' default to all dropdowns
        /// </summary>
        /// <param name="result">Full Search result returned from API</param>
        /// <returns>Full Search result with default selections</returns>
        private FullSearch AddDefaults(FullSearch result)
        {
            // Mutates both the API result and the view model's child collections. Each list gets a
            // placeholder whose name is the default dropdown text, and elsewhere that name is how
            // a selection is recognised as "nothing chosen". A null result passes through
            // untouched.
            if (result != null)
            {
                result.SupplierSection.suppliers.Insert(0, new Supplier { name = Properties.Resources.DefaultDropdownText });
                result.DepartmentSection.departmentcode.Insert(0, new DepartmentCode { name = Properties.Resources.DefaultDropdownText });
                result.DisciplineSection.disciplinetypes.Insert(0, new DisciplineType { name = Properties.Resources.DefaultDropdownText });
                result.Classifications.primary.Insert(0, new ClassificationPrimary { name = Properties.Resources.DefaultDropdownText });
                result.PackageSection.packages.Insert(0, new Package { name = Properties.Resources.DefaultDropdownText });
                result.FormatsSection.formats.Insert(0, new Format { name = Properties.Resources.DefaultDropdownText });
                result.FileTypeSection.Insert(0, new FileType { name = Properties.Resources.DefaultDropdownText });
                // The child lists get their placeholders here too, so ResetCriteria can index [0]
                // on them before any parent selection has rebuilt them.
                Departments.Insert(0, new Department { name = Properties.Resources.DefaultDropdownText });
                Series.Insert(0, new Series { name = Properties.Resources.DefaultDropdownText });
                Disciplines.Insert(0, new Discipline { name = Properties.Resources.DefaultDropdownText });
                SecondaryClasses.Insert(0, new ClassificationSecondary { name = Properties.Resources.DefaultDropdownText });
                TertiaryClasses.Insert(0, new ClassificationTertiary { name = Properties.Resources.DefaultDropdownText });
            }

            return result;
        }

        /// <summary>
        /// Cleans up any objects before clicking the sign out button
        /// </summary>
        public void SignOutCleanUp()
        {
            // Empties the shortlist, the results and every child dropdown list. AddDefaults
            // refills the child lists with placeholders on the next sign-in.
            ClearShortlist();
            if (Results != null)
            {
                Results.ItemsList.Clear();
            }

            Departments.Clear();
            Series.Clear();
            Disciplines.Clear();
            SecondaryClasses.Clear();
            TertiaryClasses.Clear();
        }

        /// <summary>
        /// Performs search using the specified search criteria
        /// </summary>
        private async Task DoSearch()
        {
            // Builds the query from every criterion that is set and not the placeholder, runs it
            // under a fresh cancellation token, then marks each result's shortlist flag and local
            // file status before showing it.
            ProgressText = "Searching...";
            ProgressVisibility = true;

            Uri searchUri = Queries.FullSearch;

            // A keyword made only of whitespace is not sent.
            if (!string.IsNullOrWhiteSpace(Keyword))
            {
                searchUri = searchUri.AddQuery("Keyword", Keyword);
            }
            if (SelectedSupplier != null && SelectedSupplier.name != Properties.Resources.DefaultDropdownText)
            {
                searchUri = searchUri.AddQuery("SupplierID", SelectedSupplier.id);
            }
            // Departments are hierarchical. A specific department is sent as DepartmentID and
            // replaces the broader DepartmentCodeID, which is sent only when the department is
            // still the placeholder.
            if (SelectedDepartmentCode != null && SelectedDepartmentCode.name != Properties.Resources.DefaultDropdownText)
            {
                if (SelectedDepartment != null && SelectedDepartment.name != Properties.Resources.DefaultDropdownText)
                {
                    searchUri = searchUri.AddQuery("DepartmentID", SelectedDepartment.id);
                }
                else
                {
                    searchUri = searchUri.AddQuery("DepartmentCodeID", SelectedDepartmentCode.id);
                }
            }
            // The same narrowing as departments: a chosen discipline is sent as SubjectID,
            // otherwise the discipline type goes as DisciplineID.
            if (SelectedDisciplineType != null && SelectedDisciplineType.name != Properties.Resources.DefaultDropdownText)
            {
                if (SelectedDiscipline != null && SelectedDiscipline.name != Properties.Resources.DefaultDropdownText)
                {
                    searchUri = searchUri.AddQuery("SubjectID", SelectedDiscipline.id);
                }
                else
                {
                    searchUri = searchUri.AddQuery("DisciplineID", SelectedDisciplineType.id);
                }
            }
            // Unlike departments, classifications add parameters at each chosen level. A secondary
            // is sent only under a chosen primary, and a tertiary only under a chosen secondary.
            if (SelectedPrimaryClass != null && SelectedPrimaryClass.name != Properties.Resources.DefaultDropdownText)
            {
                searchUri = searchUri.AddQuery("PrimaryCat", SelectedPrimaryClass.id);
                if (SelectedSecondaryClass != null && SelectedSecondaryClass.name != Properties.Resources.DefaultDropdownText)
                {
                    searchUri = searchUri.AddQuery("SecondaryCat", SelectedSecondaryClass.id);
                    if (SelectedTertiaryClass != null && SelectedTertiaryClass.name != Properties.Resources.DefaultDropdownText)
                    {
                        searchUri = searchUri.AddQuery("TertiaryCat", SelectedTertiaryClass.id);
                    }
                }
            }
            // A chosen series is sent alone as SeriesID, otherwise the package goes as PackageID.
            if (SelectedPackage != null && SelectedPackage.name != Properties.Resources.DefaultDropdownText)
            {
                if (SelectedSeries != null && SelectedSeries.name != Properties.Resources.DefaultDropdownText)
                {
                    searchUri = searchUri.AddQuery("SeriesID", SelectedSeries.id);
                }
                else
                {
                    searchUri = searchUri.AddQuery("PackageID", SelectedPackage.id);
                }
            }
            if (SelectedFormat != null && SelectedFormat.name != Properties.Resources.DefaultDropdownText)
            {
                searchUri = searchUri.AddQuery("FormatID", SelectedFormat.id);
            }
            // No FileType parameter is sent when no real file type is checked.
            if (FullSearch.FileTypeSection.AsEnumerable().Where(
                fileType => fileType.ischecked && fileType.name != Properties.Resources.DefaultDropdownText).
                Select(fileType => fileType.id).ToList().Any())
            {
                // Also omitted when every real type is checked. The placeholder makes up the one
                // extra entry, so "all checked" means a count equal to Count - 1.
                if (FullSearch.FileTypeSection.AsEnumerable().Where(
                    fileType => fileType.ischecked && fileType.name != Properties.Resources.DefaultDropdownText).
                    Select(fileType => fileType.id).ToList().Count != FullSearch.FileTypeSection.Count - 1)
                {
                    string fileTypeString = string.Join(",", FullSearch.FileTypeSection.AsEnumerable()
                        .Where(fileType => fileType.ischecked && fileType.name != Properties.Resources.DefaultDropdownText)
                        .Select(fileType => fileType.id).ToList());
                    // Ids are comma-joined and wrapped in commas. Checked ids 3 and 7 become
                    // ",3,7,".
                    fileTypeString = "," + fileTypeString + ",";
                    searchUri = searchUri.AddQuery("FileType", fileTypeString);
                }
            }
            if (SelectedDate != null)
            {
                searchUri = searchUri.AddQuery("Date", SelectedDate.ToString("dd/MM/yyyy"));
            }

            // A new source cancels any search or copy still running on the previous token.
            CTS = new CancellationTokenSource();
            Items searchResults = await ICONAPI.GetAndHandleErrors<Items>(searchUri, CTS.Token);
            if (searchResults != null)
            {
                // Results with a blank display name are dropped before anything is counted or
                // shown.
                searchResults.ItemsList = new ObservableCollection<Item>(searchResults.ItemsList.Where(x => !string.IsNullOrWhiteSpace(x.displayname)));
            }

            // The header depends on the filtered count, so a response holding only blank-named
            // items shows the plain header.
            if (searchResults != null && searchResults.ItemsList != null && searchResults.ItemsList.Count() > 0)
            {
                ResultsHeader = "Results: ";
            }
            else
            {
                ResultsHeader = "Results";
            }

            // The status check runs first, so the Results setter receives items already flagged
            // for shortlist and file status.
            Results = CheckFileStatus(searchResults);

            // Hidden whether or not results came back. CancelSearch hides it earlier when the user
            // cancels.
            ProgressVisibility = false;
        }

        /// <summary>
        /// Removes the selected items from the list of items to download
        /// </summary>
        /// <param name="item">Item to remove from shortlist</param>
        private void RemoveFromShortlist(Item item)
        {
            // Items not in the shortlist are ignored. Membership uses the list's Contains, so the
            // exact entry from the shortlist must be passed.
            if (Shortlist.ItemsList.Contains(item))
            {
                Shortlist.ItemsList.Remove(item);
                // The matching result is found by fullfilename and not by reference, because after
                // a new search the result objects differ from the shortlisted ones. Removing and
                // re-inserting it raises a collection change so the row redraws without its
                // shortlist mark.
                Item matchingItem = Results?.ItemsList.Where(x => x.isinshortlist && x.fullfilename == item.fullfilename).FirstOrDefault();
                if (matchingItem != null)
                {
                    matchingItem.isinshortlist = false;
                    int index = Results.ItemsList.IndexOf(matchingItem);
                    Results.ItemsList.RemoveAt(index);
                    Results.ItemsList.Insert(index, matchingItem);
                }
            }
        }

        /// <summary>
        /// Clears the shortlist of any entries
        /// </summary>
        public void ClearShortlist()
        {
            // Every result row is reset and re-inserted at its own index, flagged or not. Each
            // remove-and-insert raises a collection change so the row redraws.
            Shortlist.ItemsList.Clear();
            if (Results != null)
            {
                for (int i = 0; i < Results.ItemsList.Count; i++)
                {
                    Item item = Results.ItemsList[i];
                    if (item.isinshortlist)
                    {
                        item.isinshortlist = false;
                    }
                    Results.ItemsList.RemoveAt(i);
                    Results.ItemsList.Insert(i, item);
                }
            }
        }

        /// <summary>
        /// Resets the search criteria
        /// </summary>
        public void ResetCriteria()
        {
            // Does nothing before the criteria have loaded. After a failed criteria load, the
            // reset command is therefore a no-op.
            if (FullSearch == null)
            {
                return;
            }

            Keyword = string.Empty;
            // Each top-level selection takes the placeholder at index 0. Each assignment also
            // rebuilds the dependent child list through its setter, so by the time the child
            // selections below run, those lists hold only the placeholder.
            SelectedSupplier = FullSearch.SupplierSection.suppliers[0];
            SelectedDepartmentCode = FullSearch.DepartmentSection.departmentcode[0];
            SelectedDisciplineType = FullSearch.DisciplineSection.disciplinetypes[0];
            SelectedPrimaryClass = FullSearch.Classifications.primary[0];
            SelectedPackage = FullSearch.PackageSection.packages[0];
            SelectedFormat = FullSearch.FormatsSection.formats[0];
            // These child selections are usually already the placeholder after the cascades above,
            // and the setters' equality check then makes them no-ops.
            SelectedDepartment = Departments[0];
            SelectedSeries = Series[0];
            SelectedDiscipline = Disciplines[0];
            SelectedSecondaryClass = SecondaryClasses[0];
            SelectedTertiaryClass = TertiaryClasses[0];
            SelectedDate = DateTime.Now;

            // The placeholder file type is checked too, so the "select all" box matches the state
            // of the list.
            foreach (FileType x in FullSearch.FileTypeSection)
            {
                if (!x.ischecked)
                {
                    x.ischecked = true;
                }
            }

            // Clears the results in place and restores the starting hint, not the "No results
            // found" text.
            if (Results != null)
            {
                Results.ItemsList.Clear();
                ResultsDefaultText = "Select some criteria to begin searching";
            }
        }

        /// <summary>
        /// Checks the file download status
        /// </summary>
        /// <param name="files">File list</param>
        /// <returns>Modified file list</returns>
        private Items CheckFileStatus(Items files)
        {
            // A null input is passed straight back to the Results setter, which shows "No results
            // found".
            if (files == null)
            {
                return files;
            }

            if (!files.ItemsList.Any())
            {
                ResultsDefaultText = "No results found";
                return files;
            }
            ResultsDefaultText = string.Empty;
            string localLibrary = Properties.Settings.Default.LocalLibrary;
            string searchResults = Properties.Settings.Default.SearchResults;

            foreach (Item item in files.ItemsList)
            {
                string fullFileName = item.fullfilename;
                // A matching shortlist entry, by fullfilename, sets the flag and stops the scan. A
                // non-empty shortlist with no match leaves the flag false. An empty shortlist
                // leaves the flag as the server sent it.
                foreach (Item shortlistItem in Shortlist.ItemsList)
                {
                    if (shortlistItem.fullfilename == fullFileName)
                    {
                        item.isinshortlist = true;
                        break;
                    }
                    item.isinshortlist = false;
                }

                // The expected local copy sits in a subfolder named after the item's
                // classification inside the local library.
                string localFilePath = Path.Combine(Path.Combine(localLibrary, item.classification), fullFileName);
                // A file counts as Current only if the combined path stays inside the library and
                // the file exists. Otherwise a file whose name starts with filenametrim marks it
                // NeedsUpdate, and anything else is NewFile. Example: with filenametrim "Door" and
                // only "Door_A.ext" stored locally, the item is NeedsUpdate.
                if (IsWithinFolder(localLibrary, localFilePath) && File.Exists(localFilePath))
                {
                    item.status = FileStatus.Current;
                }
                else if (FileOutOfDate(item.filenametrim))
                {
                    item.status = FileStatus.NeedsUpdate;
                }
                else
                {
                    item.status = FileStatus.NewFile;
                }
            }

            return files;
        }

        /// <summary>
        /// Checks whether local file is out of date by comparing local file name to filenametrim
        /// </summary>
        /// <param name="localFileName">FileName derived from server</param>
        /// <returns>Boolean, true if an out of date version exists</returns>
        private bool FileOutOfDate(string localFileName)
        {
            // Scans every file under the local library and its subfolders, comparing names only,
            // so a match in any classification folder counts.
            string localLibrary = Properties.Settings.Default.LocalLibrary;
            try
            {
                // The prefix match is case-sensitive, and the scan stops at the first hit.
                foreach (string fileName in Directory.EnumerateFiles(localLibrary, "*", SearchOption.AllDirectories).Select(Path.GetFileName))
                {
                    if (fileName.StartsWith(localFileName))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                // Any failure to enumerate the library, such as a missing folder or denied access,
                // is treated as "out of date".
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the files to the specified local folder
        /// </summary>
        private async Task CopyResults()
        {
            // An empty shortlist does nothing and leaves the progress panel unchanged.
            if (Shortlist.ItemsList.Count() > 0)
            {
                StringBuilder progressString = new StringBuilder("Copying ");
                if (Shortlist.ItemsList.Count() == 1)
                {
                    progressString.Append("1 file...");
                }
                else
                {
                    progressString.Append(Shortlist.ItemsList.Count());
                    progressString.Append(" files...");
                }

                ProgressValue = 0;
                ProgressMaxValue = Shortlist.ItemsList.Count();
                ProgressText = progressString.ToString();
                ProgressVisibility = true;
                IndeterminateProgressVisibility = true;
                ErrorList = new List<string>();
                CancelCloseButtonText = "Cancel";
                string localLibrary = Properties.Settings.Default.LocalLibrary;
                string searchResults = Properties.Settings.Default.SearchResults;

                // Files directly inside the search-results folder are deleted before copying, so
                // it ends up holding only this run's files. Subfolders are left alone.
                DirectoryInfo d = Directory.CreateDirectory(searchResults);
                foreach (var file in d.GetFiles())
                    file.Delete();

                List<string> fileDownloadErrors = new List<string>();
                bool copyError = false;
                int filesCopied = 0;
                // A fresh source cancels any running search. The same token reaches each download,
                // and the loop checks it before every item.
                CTS = new CancellationTokenSource();
                string fullFileName;
                string subPath = string.Empty;

                for (int i = 0; i < Shortlist.ItemsList.Count; i++)
                {
                    // Cancelling stops before the next item starts. Files already copied stay in
                    // place, and the summary below still reports them.
                    if (CTS.IsCancellationRequested)
                    {
                        break;
                    }

                    Item item = Shortlist.ItemsList[i];
                    fullFileName = item.fullfilename;
                    subPath = Path.Combine(localLibrary, item.classification);
                    // Both the library target and the copy destination must resolve inside their
                    // folders. Names from the server that contain ".." or rooted parts are listed
                    // as download failures and skipped.
                    if (!IsWithinFolder(localLibrary, Path.Combine(subPath, fullFileName)) ||
                        !IsWithinFolder(searchResults, Path.Combine(searchResults, item.filename + "." + item.filetype)))
                    {
                        fileDownloadErrors.Add(item.displayname);
                        continue;
                    }
                    // Current files are not downloaded again and are copied straight from the
                    // library.
                    if (item.status == FileStatus.NewFile || item.status == FileStatus.NeedsUpdate)
                    {
                        Directory.CreateDirectory(subPath);
                        try
                        {
                            // A cancelled or failed download is caught below and counted as a
                            // download failure. The item's status stays as it was, so a later run
                            // tries it again.
                            await FileHandler.DownloadFile(item.filelocation, subPath, fullFileName, CTS.Token);
                            item.status = FileStatus.Current;
                            // The item is replaced at its own index in the shortlist, and in the
                            // results when it is present there, so both lists redraw with the new
                            // Current status.
                            Shortlist.ItemsList.RemoveAt(i);
                            Shortlist.ItemsList.Insert(i, item);
                            if (Results != null && Results.ItemsList.Contains(item))
                            {
                                int index = Results.ItemsList.IndexOf(item);
                                Results.ItemsList.RemoveAt(index);
                                Results.ItemsList.Insert(index, item);
                            }
                        }
                        catch (Exception)
                        {
                            fileDownloadErrors.Add(item.displayname);
                            continue;
                        }
                    }

                    // The folder is recreated on each pass in case it disappeared during the run.
                    // The copy overwrites any file already at the destination.
                    Directory.CreateDirectory(searchResults);
                    string fileToCopy = Path.Combine(subPath, fullFileName);
                    string fileDestination = Path.Combine(searchResults, item.filename + "." + item.filetype);
                    try
                    {
                        // The destination name is built from filename and filetype, not
                        // fullfilename, so two items sharing those values overwrite each other.
                        File.Copy(fileToCopy, fileDestination, true);
                        filesCopied++;
                    }
                    catch (Exception)
                    {
                        copyError = true;
                    }

                    // Skipped and failed-download items do not advance the bar. The bar is forced
                    // to full after the loop.
                    ProgressValue++;
                }

                // Once the loop ends the bar shows complete and the cancel button becomes a close
                // button.
                ProgressValue = ProgressMaxValue;
                IndeterminateProgressVisibility = false;
                CancelCloseButtonText = "Close";

                StringBuilder progressTextString = new StringBuilder("Successfully copied ");
                if (filesCopied == 1)
                {
                    progressTextString.Append("1 file");
                }
                else
                {
                    progressTextString.Append(filesCopied);
                    progressTextString.Append(" files");
                }
                progressTextString.Append(Environment.NewLine);

                // The copy-failure message replaces the success count rather than being added to
                // it. A download-failure count is appended whenever any download failed.
                if (fileDownloadErrors.Any())
                {
                    if (copyError)
                    {
                        ProgressText = "Failed to copy files. Please ensure your Search Results folder exists and has write permissions.";
                    }
                    else
                    {
                        ProgressText = progressTextString.ToString();
                    }

                    StringBuilder cantDownloadString = new StringBuilder("Failed to download ");
                    cantDownloadString.Append(fileDownloadErrors.Count);
                    if (fileDownloadErrors.Count == 1)
                    {
                        cantDownloadString.Append(" file:");
                    }
                    else
                    {
                        cantDownloadString.Append(" files:");
                    }

                    // The names of the failed files go to the view as a new list, which the error
                    // panel shows.
                    ErrorList = fileDownloadErrors;

                    ProgressText = ProgressText + cantDownloadString?.ToString();
                }
                else
                {
                    if (copyError)
                    {
                        ProgressText = "Failed to copy files. Please ensure your Search Results folder exists and has write permissions.";
                    }
                    else
                    {
                        ProgressText = progressTextString.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether a path resolves to a location inside the given folder
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            try
            {
                // Both paths are made absolute, which resolves "." and "..". An empty base folder
                // stands for the current directory.
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
                // The trailing separator stops a sibling folder that shares the prefix from
                // matching. Example: with base "C:\Lib", the root becomes "C:\Lib\", so
                // "C:\Lib2\x" fails and "C:\Lib\a\x" passes.
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                // The comparison ignores case. A path that cannot be resolved is caught below and
                // treated as outside the folder.
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the search results folder
        /// </summary>
        private void ShowLocalFolder()
        {
            // Opens the configured search-results folder in the shell file browser. The folder is
            // not checked or created first.
            Process.Start("explorer.exe", Properties.Settings.Default.SearchResults);
        }

        /// <summary>
        /// Selects all file types in the filter dropdown
        /// </summary>
        /// <param name="type">Selected FileType</param>
        private void SelectAllFileTypes(FileType type)
        {
            // Only the placeholder entry acts as "select all". Its new checked state is copied to
            // every file type, itself included. Toggling any other type changes nothing here.
            if (type.name == Properties.Resources.DefaultDropdownText)
            {
                foreach (FileType fileType in FullSearch.FileTypeSection)
                {
                    if (type.ischecked)
                    {
                        fileType.ischecked = true;
                        continue;
                    }
                    fileType.ischecked = false;
                }
            }
        }

        /// <summary>
        /// Selects all results with 'Add to shortlist' function
        /// </summary>
        private void SelectAllResults()
        {
            // Adds every result not yet shortlisted and then redraws each row by removing and
            // re-inserting it at the same index. Already shortlisted results are not added twice.
            if (Results != null && Results.ItemsList.Any())
            {
                ShortlistDefaultText = string.Empty;

                for (int i = 0; i < Results.ItemsList.Count(); i++)
                {
                    Item item = Results.ItemsList[i];
                    if (!item.isinshortlist)
                    {
                        Shortlist.ItemsList.Add(Results.ItemsList[i]);
                        item.isinshortlist = true;
                    }

                    // In order to update the results popup, the results list must be changed
                    Results.ItemsList.RemoveAt(i);
                    Results.ItemsList.Insert(i, item);
                }
            }
        }

        #region Set classification dropdowns

        /// <summary>
        /// Sets the secondary classifications on item changed
        /// </summary>
        private void SetSecondaries()
        {
            // The child list is rebuilt as a new collection with the placeholder first. The
            // placeholder is selected before the list is assigned, so the tertiary cascade has
            // already run when the view sees the new list.
            if (SelectedPrimaryClass != null && SelectedPrimaryClass.secondary != null)
            {
                ObservableCollection<ClassificationSecondary> classifications = new ObservableCollection<ClassificationSecondary>();
                foreach (ClassificationSecondary classification in SelectedPrimaryClass.secondary)
                {
                    classifications.Add(classification);
                }
                classifications.Insert(0, new ClassificationSecondary { name = Properties.Resources.DefaultDropdownText });
                // The placeholder has no tertiary children, so selecting it resets the tertiary
                // list to the placeholder alone.
                SelectedSecondaryClass = classifications[0];
                SecondaryClasses = classifications;
            }
            else
            {
                // With no parent or no children, the existing collection is emptied in place and
                // refilled with a single placeholder, keeping the same object bound to the view.
                SecondaryClasses.Clear();
                SecondaryClasses.Add(new ClassificationSecondary { name = Properties.Resources.DefaultDropdownText });
                SelectedSecondaryClass = SecondaryClasses[0];
            }
        }

        /// <summary>
        /// Sets the tertiary classifications on item changed
        /// </summary>
        private void SetTertiaries()
        {
            // Same pattern as SetSecondaries, one level down. Nothing cascades further from here.
            if (SelectedSecondaryClass != null && SelectedSecondaryClass.tertiary != null)
            {
                ObservableCollection<ClassificationTertiary> classifications = new ObservableCollection<ClassificationTertiary>();
                foreach (ClassificationTertiary classification in SelectedSecondaryClass.tertiary)
                {
                    classifications.Add(classification);
                }
                classifications.Insert(0, new ClassificationTertiary { name = Properties.Resources.DefaultDropdownText });
                SelectedTertiaryClass = classifications[0];
                TertiaryClasses = classifications;
            }
            else
            {
                TertiaryClasses.Clear();
                TertiaryClasses.Add(new ClassificationTertiary { name = Properties.Resources.DefaultDropdownText });
                SelectedTertiaryClass = TertiaryClasses[0];
            }
        }

        #endregion

        #region Set department dropdowns

        /// <summary>
        /// Sets the departments on item changed
        /// </summary>
        private void SetDepartments()
        {
            // Same rebuild pattern. Selecting the new placeholder department also runs
            // SetRoomDatasheets for it.
            if (SelectedDepartmentCode != null && SelectedDepartmentCode.departments != null)
            {
                ObservableCollection<Department> departments = new ObservableCollection<Department>();
                foreach (Department department in SelectedDepartmentCode.departments)
                {
                    departments.Add(department);
                }
                departments.Insert(0, new Department { name = Properties.Resources.DefaultDropdownText });
                SelectedDepartment = departments[0];
                Departments = departments;
            }
            else
            {
                Departments.Clear();
                Departments.Add(new Department { name = Properties.Resources.DefaultDropdownText });
                SelectedDepartment = Departments[0];
            }
        }

        /// <summary>
        /// Sets the room datasheets on item changed
        /// </summary>
        private void SetRoomDatasheets()
        {
            // Does nothing until the criteria have loaded, since the datasheets come from
            // FullSearch and not from the department itself.
            if (FullSearch != null)
            {
                if (SelectedDepartment != null && FullSearch.DepartmentSection.roomdatasheets != null)
                {
                    // A department without an id, such as the placeholder, returns early and
                    // leaves the previous datasheet list and selection in place.
                    if (SelectedDepartment.id == null)
                    {
                        return;
                    }

                    ObservableCollection<RoomDatasheet> roomDatasheets = new ObservableCollection<RoomDatasheet>();
                    // Keeps only the datasheets whose departmentid equals the selected
                    // department's id.
                    foreach (RoomDatasheet roomDatasheet in FullSearch.DepartmentSection.roomdatasheets.Where(r => r.departmentid == SelectedDepartment.id))
                    {
                        roomDatasheets.Add(roomDatasheet);
                    }
                    roomDatasheets.Insert(0, new RoomDatasheet { name = Properties.Resources.DefaultDropdownText });
                    SelectedRoomDatasheet = roomDatasheets[0];
                    RoomDatasheets = roomDatasheets;
                }
                else
                {
                    RoomDatasheets.Clear();
                    RoomDatasheets.Add(new RoomDatasheet { name = Properties.Resources.DefaultDropdownText });
                    SelectedRoomDatasheet = RoomDatasheets[0];
                }
            }
        }

        #endregion

        #region Set discipline dropdowns

        /// <summary>
        /// Sets the disciplines on item changed
        /// </summary>
        private void SetDisciplines()
        {
            // Same rebuild pattern for disciplines under the chosen discipline type.
            if (SelectedDisciplineType != null && SelectedDisciplineType.disciplines != null)
            {
                ObservableCollection<Discipline> disciplines = new ObservableCollection<Discipline>();
                foreach (Discipline discipline in SelectedDisciplineType.disciplines)
                {
                    disciplines.Add(discipline);
                }
                disciplines.Insert(0, new Discipline { name = Properties.Resources.DefaultDropdownText });
                SelectedDiscipline = disciplines[0];
                Disciplines = disciplines;
            }
            else
            {
                Disciplines.Clear();
                Disciplines.Add(new Discipline { name = Properties.Resources.DefaultDropdownText });
                SelectedDiscipline = Disciplines[0];
            }
        }

        #endregion

        #region Set series dropdowns

        /// <summary>
        /// Sets the series on item changed
        /// </summary>
        private void SetSeries()
        {
            // Same rebuild pattern for series under the chosen package.
            if (SelectedPackage != null && SelectedPackage.series != null)
            {
                ObservableCollection<Series> series = new ObservableCollection<Series>();
                foreach (Series s in SelectedPackage.series)
                {
                    series.Add(s);
                }
                series.Insert(0, new Series { name = Properties.Resources.DefaultDropdownText });
                SelectedSeries = series[0];
                Series = series;
            }
            else
            {
                Series.Clear();
                Series.Add(new Series { name = Properties.Resources.DefaultDropdownText });
                SelectedSeries = Series[0];
            }
        }

        #endregion

        #region Cancel

        /// <summary>
        /// Sends a cancel command to cancel searching
        /// </summary>
        private void CancelSearch()
        {
            // Signals the running search and hides its panel at once. The request itself stops
            // only where the API call observes the token.
            CTS.Cancel();
            ProgressVisibility = false;
        }

        /// <summary>
        /// Sends a cancel command to cancel copying, and closes the progress panel
        /// </summary>
        private void CancelCopy()
        {
            // Signals the copy loop and any download in progress, and hides the panel. The loop
            // still finishes its current item and updates the summary text.
            CTS.Cancel();
            ProgressVisibility = false;
        }

        #endregion

        #endregion
    }
}
