/*
 * A setup page where the user picks one of two license levels, stored as JSON in a file under the
 * local application data folder. On construction it splits each level's resource text into a bold
 * label and plain text, loads any saved level into the combo box, and remembers that index. Next
 * and Save & Exit are enabled only while a level is selected and ErrorMsg is empty; ErrorMsg is
 * set by read or write failures and cleared by a successful write. Leaving through either button
 * writes the file only if the selection differs from the loaded one. A warning dialog is shown
 * when a previously saved level is changed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CompanionProductExtension
{
    /// <summary>
    /// UserControlBase control
    /// </summary>
    public partial class OpenPathsConfigUserControl : WixInstallBA.UserControlBase
    {
        /// <summary>
        /// The order matters: index 0 maps to "advanced" and index 1 to "ultimate" when reading and
        /// when saving.
        /// </summary>
        public ObservableCollection<string> LicenseTypes = new ObservableCollection<string>
                {
                    "OpenPaths - Advanced",
                    "OpenPaths - Ultimate"
                };

        public class LicenseData
        {
            public string level { get; set; }

            public LicenseData()
            {
                level = "";
            }
        }

        /// <summary>
        /// Index loaded from the file, or -1 when there was none. The save code compares against it
        /// to skip unchanged writes and to decide whether to warn.
        /// </summary>
        private int _originalLicenseIndex; 

        public OpenPathsConfigUserControl() : base()
        {
            _originalLicenseIndex = -1;
            this.InitializeComponent();

            this.LicenseSelectionComboBox.ItemsSource = LicenseTypes;

            // Process license text with simple markup
            string advancedText = CompanionProductExtension.Properties.Resources.OpenPathsConfigAdvanced_Text;
            string ultimateText = CompanionProductExtension.Properties.Resources.OpenPathsConfigUltimate_Text;
            // Greedy and single-line: for "<Bold>Advanced:</Bold> adds tools", label is
            // "Advanced:" and text is " adds tools". Anything before <Bold> is dropped. With no
            // match, the TextBlock keeps its XAML text.
            Regex rx = new Regex(@"<Bold>(?<label>.*)</Bold>(?<text>.*)");
            Match match = rx.Match(advancedText);
            if (match.Success)
            {
                // Setting Text to empty clears the existing inlines, so the bold and plain runs
                // replace the text instead of being added to it.
                AdvancedText.Text = "";
                AdvancedText.Inlines.Add(new Bold(new Run(match.Groups["label"].Value)));
                AdvancedText.Inlines.Add(new Run(match.Groups["text"].Value));
            }
            match = rx.Match(ultimateText);
            if (match.Success)
            {
                UltimateText.Text = "";
                UltimateText.Inlines.Add(new Bold(new Run(match.Groups["label"].Value)));
                UltimateText.Inlines.Add(new Run(match.Groups["text"].Value));
            }

            // Read existing license configuration
            GetExistingLicenseSelection();
            // The rule holds from the start too: a first run has no selection, so no SelectionChanged.
            NextButton.IsEnabled = SaveExitButton.IsEnabled = IsNextPermitted();
        }

        private static string _localAppDataDir = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
        private static string _openPathsDir = System.IO.Path.Combine(_localAppDataDir, "Bentley", "OpenPaths");
        private static string _licenseFile = System.IO.Path.Combine(_openPathsDir, "license.json");

        private void GetExistingLicenseSelection()
        {
            try
            {
                // Creating the folder first (this does nothing if it already exists) means a
                // missing folder shows up as FileNotFoundException and takes the quiet first-run
                // path, instead of DirectoryNotFoundException, which would land in the general
                // catch and block Next.
                System.IO.Directory.CreateDirectory(_openPathsDir);
                using (StreamReader sr = new StreamReader(_licenseFile))
                {
                    LicenseData? existingLicense = Newtonsoft.Json.JsonConvert.DeserializeObject<LicenseData>(sr.ReadToEnd());

                    if (existingLicense != null)
                    {
                        // Case-insensitive: "Ultimate" selects 1, while "" (the constructor
                        // default when JSON has no level) selects -1. A JSON null level makes
                        // ToLower throw, and the general catch handles it. An empty file
                        // deserializes to null and leaves the selection unchanged.
                        if (existingLicense.level.ToLower().CompareTo("advanced") == 0)
                        {
                            LicenseSelectionComboBox.SelectedIndex = 0;
                        }
                        else if (existingLicense.level.ToLower().CompareTo("ultimate") == 0)
                        {
                            LicenseSelectionComboBox.SelectedIndex = 1;
                        }
                        else
                        {
                            LicenseSelectionComboBox.SelectedIndex = -1;
                        }
                    }
                    _originalLicenseIndex = LicenseSelectionComboBox.SelectedIndex;
                }
            }
            catch (FileNotFoundException)
            {
                // First run: with no file and no error, Next depends only on the user making a
                // selection.
                LicenseSelectionComboBox.SelectedIndex = -1;
                _originalLicenseIndex = -1;
            }
            catch (Exception ex)
            {
                // Malformed JSON or an unreadable file ends up here; the non-empty ErrorMsg keeps
                // both buttons disabled.
                ErrorMsg.Text = ex.Message;
            }
        }

        public bool IsNextPermitted()
        {
            return this.LicenseSelectionComboBox.SelectedIndex != -1 && ErrorMsg.Text.Length == 0;
        }

        private void SaveLicenseConfiguration()
        {
            // An unchanged selection writes nothing and shows no dialog. Every index other than 0
            // is written as ultimate; the callers' buttons are enabled only while an item is
            // selected.
            if (_originalLicenseIndex != LicenseSelectionComboBox.SelectedIndex)
            {
                LicenseData license = new LicenseData();
                if (LicenseSelectionComboBox.SelectedIndex == 0) // Advanced
                {
                    license.level = "advanced";
                }
                else // Ultimate
                {
                    license.level = "ultimate";
                }
                // Produces {"level":"advanced"} or {"level":"ultimate"}, which the reader maps
                // back to index 0 or 1.
                string jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(license);
                try
                {
                    System.IO.Directory.CreateDirectory(_openPathsDir);
                    using (StreamWriter outputFile = new StreamWriter(_licenseFile))
                    {
                        outputFile.WriteLine(jsonStr);
                    }
                    // A successful write clears any earlier read or write error.
                    ErrorMsg.Text = "";
                }
                catch (Exception ex)
                {
                    ErrorMsg.Text = ex.Message;
                }

                // Show restart Bentley procucts warning if coming back to this page
                if (_originalLicenseIndex != -1)
                {
                    ConfigChangeWarningDialog dialog = new ConfigChangeWarningDialog(Window.GetWindow(this));
                    dialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// The save runs before the base class changes page, so any dialog appears while this page
        /// is still current.
        /// </summary>
        protected override void ButtonClick_PageChangeNext(object sender, RoutedEventArgs e)
        {
            SaveLicenseConfiguration();
            base.ButtonClick_PageChangeNext(sender, e);
        }

        private void ButtonClick_PageChange_Cancel(object sender, RoutedEventArgs e)
        {
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_CancelPage(sender, e);
        }

        private void ButtonClick_PageChange_SaveExit(object sender, RoutedEventArgs e)
        {
            SaveLicenseConfiguration();
            // The save, and any dialog it opens, finishes before the application is closed.
            WixInstallBA.WixInstallBA.SetupView.ButtonClick_CloseApplication(sender, e);
        }

        private void ButtonClick_PageChangeBackToLicenseAcceptPage(object sender, RoutedEventArgs e)
        {
            // If no page is registered under that name, the click does nothing.
            Grid? licenseAcceptPage = WixInstallBA.WixInstallBA.SetupView.GetPageByName("LicenseAcceptPage");
            if (licenseAcceptPage == null)
                return;

            WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Modal(
                   this, null, licenseAcceptPage, false);
        }

        private void LicenseSelectionComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Recomputed on every selection change; a pending ErrorMsg still keeps both buttons
            // disabled.
            NextButton.IsEnabled = SaveExitButton.IsEnabled = IsNextPermitted();
        }
    }
}
