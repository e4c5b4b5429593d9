/*
 * Form for the kiosk URL and admin password, used in two modes chosen by the caller. In first-run
 * mode the change-password box is forced on and hidden, so a password is required; in edit mode
 * the saved URL is prefilled and the password is replaced only when the box is ticked. Launch
 * validates the input, writes the result to the settings file and opens a new WebViewPage, while
 * Close shuts down the application.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using KioskApp.Models;
using KioskApp.Services;

namespace KioskApp.Views
{
    public partial class ConfigurationView : Page
    {
        private readonly SettingsService _settingsService;
        private readonly bool _isInitialSetup;

        public ConfigurationView(SettingsService settingsService, bool isInitialSetup = true)
        {
            InitializeComponent();
            _settingsService = settingsService;
            _isInitialSetup = isInitialSetup;

            if (_isInitialSetup)
            {
                // Mode première configuration
                chkChangePassword.IsChecked = true;
                // Checked before being hidden so the form state matches the rule that first-run
                // setup always needs a password.
                chkChangePassword.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Mode modification
                var settings = _settingsService.LoadSettings();
                UrlTextBox.Text = settings.Url;
                chkChangePassword.IsChecked = false;
            }
        }

        private void chkChangePassword_Changed(object sender, RoutedEventArgs e)
        {
            // Only an explicit false clears both boxes, so unticking discards typed passwords,
            // while an indeterminate state leaves them.
            if (chkChangePassword.IsChecked == false)
            {
                PasswordBox.Clear();
                ConfirmPasswordBox.Clear();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application, not just this page, in either mode.
            Application.Current.Shutdown();
        }

        private void LaunchButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorTextBlock.Visibility = Visibility.Collapsed;

            // Trimmed first, so a URL typed with surrounding spaces is stored without them.
            string url = UrlTextBox.Text.Trim();

            // Validation de l'URL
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

            // Gestion du mot de passe
            var settings = _settingsService.LoadSettings();

            // Settings come from disk so fields this form does not edit, such as the stored hash
            // in edit mode, carry over to the save.
            if (_isInitialSetup)
            {
                // Première configuration : mot de passe obligatoire
                string password = PasswordBox.Password;
                string confirmPassword = ConfirmPasswordBox.Password;

                // Checks run in this order, so an empty entry wins over a mismatch: typing 'abc'
                // twice passes the first two and fails the minimum of 4.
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

                // Sauvegarder la configuration initiale
                settings.Url = url;
                settings.PasswordHash = SettingsService.HashPassword(password);
                // Only first-run sets IsConfigured; edit mode keeps the loaded value.
                settings.IsConfigured = true;
            }
            else
            {
                // MODIFICATION depuis la page web
                if (chkChangePassword.IsChecked == true)
                {
                    // Vérifier que les champs mot de passe sont remplis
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

                    // Mettre à jour le mot de passe
                    settings.PasswordHash = SettingsService.HashPassword(password);
                }

                // Mettre à jour l'URL dans tous les cas
                settings.Url = url;
            }

            // Sauvegarder les paramètres modifiés
            _settingsService.SaveSettings(settings);

            // Naviguer vers la page web
            NavigationService?.Navigate(new WebViewPage(_settingsService));
        }

        private void ShowError(string message)
        {
            ErrorTextBlock.Text = message;
            ErrorTextBlock.Visibility = Visibility.Visible;
        }
    }
}
