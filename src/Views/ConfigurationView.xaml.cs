/*
 * Edits the kiosk's URL and administrator password and saves them through SettingsService before
 * opening the browser page. In initial-setup mode a password is mandatory and the change-password
 * checkbox is hidden; in reconfiguration mode the saved URL is prefilled and the stored hash is
 * replaced only when the box is checked. The page also toggles the machine-wide AllowEdgeSwipe
 * policy: it reads the value directly from HKLM, writes it through an elevated PowerShell process,
 * then reads the registry again to update the status text and button.
 */
using KioskApp.Models;
using KioskApp.Services;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace KioskApp.Views
{
    public partial class ConfigurationView : Page
    {
        private readonly SettingsService _settingsService;
        /// <summary>
        /// Fixed at construction; it decides the checkbox setup here and which password branch
        /// LaunchButton_Click takes.
        /// </summary>
        private readonly bool _isInitialSetup;

        /// <summary>
        /// Defaults to initial setup; AuthenticationView passes false explicitly after a correct
        /// password.
        /// </summary>
        public ConfigurationView(SettingsService settingsService, bool isInitialSetup = true)
        {
            InitializeComponent();
            _settingsService = settingsService;
            _isInitialSetup = isInitialSetup;

            if (_isInitialSetup)
            {
                // First launch: force password setup
                chkChangePassword.IsChecked = true;
                // The initial branch of LaunchButton_Click never reads the checkbox, so hiding it
                // only removes it from view; the password is required either way.
                chkChangePassword.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Reconfig mode: load current URL
                var settings = _settingsService.LoadSettings();
                // Only the hash is stored, so the password boxes start empty and cannot show the
                // current password.
                UrlTextBox.Text = settings.Url;
                chkChangePassword.IsChecked = false;
            }

            RefreshEdgeUIStatus();
        }

        // ── Edge swipe policy ─────────────────────────────────────────────

        private const string EdgeUIRegistryPath =
            @"SOFTWARE\Policies\Microsoft\Windows\EdgeUI";
        private const string EdgeUIValueName = "AllowEdgeSwipe";

        /// <summary>
        /// Reads the current state of AllowEdgeSwipe in the registry.
        /// Returns true if swipes are disabled (value == 0).
        /// </summary>
        private bool IsEdgeUIDisabled()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(EdgeUIRegistryPath);
                if (key == null) return false;

                object? val = key.GetValue(EdgeUIValueName);
                // Counts as disabled only when the value exists as a DWORD equal to 0; a missing
                // key or value, another value such as 1, a non-integer type or a read error all
                // count as swipes allowed.
                return val is int i && i == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshes the UI based on the current state of the registry.
        /// </summary>
        private void RefreshEdgeUIStatus()
        {
            if (IsEdgeUIDisabled())
            {
                EdgeUIStatusText.Text = "✔ Edge swipes are currently blocked.\n(Restart your computer when changing this setting)";
                EdgeUIStatusText.Foreground = Brushes.Green;
                EdgeUIToggleButton.Content = "Re-enable";
                EdgeUIToggleButton.Background = Brushes.Gray;
            }
            else
            {
                EdgeUIStatusText.Text = "⚠ Edge swipes are currently active";
                EdgeUIStatusText.Foreground = Brushes.OrangeRed;
                EdgeUIToggleButton.Content = "Block swipes";
                EdgeUIToggleButton.Background = Brushes.Green;
            }
        }

        private void EdgeUIToggleButton_Click(object sender, RoutedEventArgs e)
        {
            bool currentlyDisabled = IsEdgeUIDisabled();
            // Writes the opposite of the current state: a stored 0 leads to writing 1, and
            // anything else, including a missing value, leads to writing 0.
            int newValue = currentlyDisabled ? 1 : 0;

            try
            {
                // The runas verb asks Windows for elevation and only takes effect when
                // UseShellExecute is true; the script creates the policy key if it is missing,
                // then writes the value as a DWORD.
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-Command \"" +
                                $"If (-not (Test-Path 'HKLM:\\{EdgeUIRegistryPath}')) " +
                                $"{{ New-Item -Path 'HKLM:\\{EdgeUIRegistryPath}' -Force | Out-Null }}; " +
                                $"Set-ItemProperty -Path 'HKLM:\\{EdgeUIRegistryPath}' " +
                                $"-Name '{EdgeUIValueName}' -Value {newValue} -Type DWord -Force\"",
                    Verb = "runas",
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                using var process = Process.Start(psi);
                // Blocks the UI thread until PowerShell exits, so the refresh below reads the new
                // value; if no process object is returned, nothing waits.
                process?.WaitForExit();

                // Reading the registry again instead of trusting newValue keeps the display
                // matching the real state, even when the script failed without raising an error
                // here.
                RefreshEdgeUIStatus();
            }
            catch (Exception ex) when (ex.Message.Contains("cancelled") ||
                                       (ex is System.ComponentModel.Win32Exception win32Ex && win32Ex.NativeErrorCode == 1223))
            {
                // User refused UAC — no need to handle anything
            }
            catch (Exception ex)
            {
                // Any other failure to start the process is reported; cancellations matched by the
                // filter above end silently and leave the display unchanged.
                MessageBox.Show($"Error while modifying registry :\n{ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Wired to both Checked and Unchecked; unchecking empties both boxes, so leftover text is
        /// not reused if the box is checked again.
        /// </summary>
        private void chkChangePassword_Changed(object sender, RoutedEventArgs e)
        {
            // Clear password fields when unchecking
            if (chkChangePassword.IsChecked == false)
            {
                PasswordBox.Clear();
                ConfirmPasswordBox.Clear();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the application
            Application.Current.Shutdown();
        }

        private void LaunchButton_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order, URL first and then password, and each failure returns before
            // anything is saved.
            ErrorTextBlock.Visibility = Visibility.Collapsed;

            // Check URL
            string url = UrlTextBox.Text.Trim();
            if (string.IsNullOrEmpty(url))
            {
                ShowError("Please enter a URL.");
                return;
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uriResult) || 
                (uriResult.Scheme != Uri.UriSchemeHttp && uriResult.Scheme != Uri.UriSchemeHttps))
            {
                ShowError("Please enter a valid URL (http:// or https://).");
                return;
            }

            // Starting from the saved settings keeps the fields this page leaves alone, such as
            // the existing hash in reconfiguration mode.
            var settings = _settingsService.LoadSettings();

            // Handle passwords
            if (_isInitialSetup)
            {
                // Initial mode: password is mandatory
                string password = PasswordBox.Password;
                string confirmPassword = ConfirmPasswordBox.Password;

                if (string.IsNullOrEmpty(password))
                {
                    ShowError("Please enter a password.");
                    return;
                }

                // Checks run empty, then match, then length: "abc" against "abd" reports a
                // mismatch, while "abc" entered twice reports the length error.
                if (password != confirmPassword)
                {
                    ShowError("Passwords do not match.");
                    return;
                }

                if (password.Length < 4)
                {
                    ShowError("Password must be at least 4 characters long.");
                    return;
                }

                settings.Url = url;
                settings.PasswordHash = SettingsService.HashPassword(password);
                // Once saved, this flag makes MainWindow open the browser directly on the next
                // launch.
                settings.IsConfigured = true;
            }
            else
            {
                // Reconfig mode: password only if checkbox is checked
                if (chkChangePassword.IsChecked == true) 
                {
                    string password = PasswordBox.Password;
                    string confirmPassword = ConfirmPasswordBox.Password;

                    if (string.IsNullOrEmpty(password))
                    {
                        ShowError("Please enter a password.");
                        return;
                    }

                    if (password != confirmPassword)
                    {
                        ShowError("Passwords do not match.");
                        return;
                    }

                    if (password.Length < 4)
                    {
                        ShowError("Password must be at least 4 characters long.");
                        return;
                    }

                    // Only the hash changes here; IsConfigured keeps its saved value.
                    settings.PasswordHash = SettingsService.HashPassword(password);
                }

                settings.Url = url;
            }

            // Saved before navigating, because WebViewPage reads the URL from the file in its
            // constructor.
            _settingsService.SaveSettings(settings);

            // Navigate to the web page
            NavigationService?.Navigate(new WebViewPage(_settingsService));
        }

        private void ShowError(string message)
        {
            ErrorTextBlock.Text = message;
            ErrorTextBlock.Visibility = Visibility.Visible;
        }
    }
}
