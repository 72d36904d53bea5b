/*
 * Backs a settings panel that chooses two folders, a local library and a search results folder.
 * Both values start from the saved application settings or, when blank, from subfolders of the
 * user's Documents folder. The setters refuse a value equal to the other folder. SaveCommand
 * creates any missing folder, persists both paths and hides the panel, and OpenExplorerCommand
 * lets the user pick either folder in a dialog chosen by a string parameter.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.IO;
using System.Windows.Forms;

namespace ICON_BIM_Desktop.ViewModel {
    public class SettingsViewModel : IconViewModelBase {
        private RelayCommand saveCommand;
        private RelayCommand<string> openExplorerCommand;
        private string localLibraryText;
        private string searchResultsText;
        private bool settingsVisibility;

        /// <summary>
        /// The defaults go through the setters. When LocalLibraryText is set, SearchResultsText is
        /// still null, so that check passes. If both saved paths are equal, the second setter shows
        /// a message and refuses, leaving null, and the Documents default below then fills it.
        /// </summary>
        public SettingsViewModel() {
            LocalLibraryText = Properties.Settings.Default.LocalLibrary;
            SearchResultsText = Properties.Settings.Default.SearchResults;
            if (string.IsNullOrWhiteSpace(LocalLibraryText)) {
                LocalLibraryText = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "IxreZa", "Local Library");
            }
            if (string.IsNullOrWhiteSpace(SearchResultsText)) {
                SearchResultsText = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "IxreZa", "Search Results");
            }
        }

        /// <summary>
        /// Nothing is saved if the folders match or either one cannot be created, and in both cases
        /// the panel stays visible.
        /// </summary>
        private void Save() {
            if (FoldersValid(LocalLibraryText, SearchResultsText)) {
                try {
                    if (!Directory.Exists(LocalLibraryText)) {
                        Directory.CreateDirectory(LocalLibraryText);
                    }
                    if (!Directory.Exists(SearchResultsText)) {
                        Directory.CreateDirectory(SearchResultsText);
                    }
                } catch (Exception e) {
                    // An error such as an invalid path or denied access is shown, and the save
                    // stops before any setting is written.
                    ShowMessageBox("Error accessing library folders:" + Environment.NewLine + e.Message);
                    return;
                }
                Properties.Settings.Default.LocalLibrary = LocalLibraryText;
                Properties.Settings.Default.SearchResults = SearchResultsText;
                // This persists both paths, which the constructor reads back on the next start.
                Properties.Settings.Default.Save();
                SettingsVisibility = false;
            }
        }

        /// <summary>
        /// Only two non-blank, identical strings are rejected, and a message box is shown as a side
        /// effect. The comparison is ordinal and case-sensitive, so "C:\A" against "c:\a", or a
        /// path with a trailing slash, passes, and blank values always count as valid.
        /// </summary>
        private bool FoldersValid(string folder1, string folder2) {
            if (!string.IsNullOrWhiteSpace(folder1) && !string.IsNullOrWhiteSpace(folder2) && folder1 == folder2) {
                ShowMessageBox("Local Library and Search Result folders must have different locations.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The field must be "locallibrary" or "searchresults". Any other value opens the dialog
        /// with no starting folder and discards the choice.
        /// </summary>
        private void OpenExplorer(string field) {
            string initialFolder = string.Empty;
            if (field == "locallibrary") {
                initialFolder = LocalLibraryText;
            } else if (field == "searchresults") {
                initialFolder = SearchResultsText;
            }
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = initialFolder;
            // The dialog result is ignored. On Cancel, SelectedPath still holds the initial
            // folder, so the setter sees no change.
            folderBrowserDialog.ShowDialog();
            if (field == "locallibrary") {
                LocalLibraryText = folderBrowserDialog.SelectedPath;
            } else if (field == "searchresults") {
                SearchResultsText = folderBrowserDialog.SelectedPath;
            }
            folderBrowserDialog.Dispose();
        }

        public RelayCommand SaveCommand {
            // The command is created on first access and reused after that.
            get { return saveCommand ?? (saveCommand = new RelayCommand(() => Save())); }
        }

        public RelayCommand<string> OpenExplorerCommand {
            get { return openExplorerCommand ?? (openExplorerCommand = new RelayCommand<string>((field) => OpenExplorer(field))); }
        }

        public string LocalLibraryText {
            get {
                return localLibraryText;
            }
            set {
                if (value != localLibraryText) {
                    // A value equal to the other folder is refused. PropertyChanged still fires,
                    // so a bound text box reverts to the value that was kept.
                    if (FoldersValid(value, SearchResultsText)) {
                        localLibraryText = value;
                    }
                    NotifyPropertyChanged("LocalLibraryText");
                }
            }
        }

        public string SearchResultsText {
            get {
                return searchResultsText;
            }
            set {
                if (value != searchResultsText) {
                    if (FoldersValid(value, LocalLibraryText)) {
                        searchResultsText = value;
                    }
                    NotifyPropertyChanged("SearchResultsText");
                }
            }
        }

        /// <summary>
        /// Save sets this to false once both folders are stored, and only a real change raises
        /// PropertyChanged.
        /// </summary>
        public bool SettingsVisibility {
            get {
                return settingsVisibility;
            }
            set {
                if (value != settingsVisibility) {
                    settingsVisibility = value;
                    NotifyPropertyChanged("SettingsVisibility");
                }
            }
        }
    }
}
