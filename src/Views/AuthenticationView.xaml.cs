/*
 * Guards the settings screen. The entered password is hashed and compared with the stored hash,
 * which is re-read from disk on every attempt, and a match navigates the frame to
 * ConfigurationView in reconfiguration mode. Cancel instead returns to a freshly built
 * WebViewPage.
 */
using KioskApp.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace KioskApp.Views
{
    public partial class AuthenticationView : Page
    {
        private readonly SettingsService _settingsService;

        public AuthenticationView(SettingsService settingsService)
        {
            InitializeComponent();
            _settingsService = settingsService;

            // Focus on TextBox when displaying the page
            this.Loaded += (s, e) => PasswordBox.Focus();
        }

        private void ValidateButton_Click(object sender, RoutedEventArgs e)
        {
            ValidatePassword();
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ValidatePassword();
            }
        }

        /// <summary>
        /// Shared by the Validate button and the Enter key; it hides any earlier error first, so
        /// only the current attempt's message is shown.
        /// </summary>
        private void ValidatePassword()
        {
            ErrorTextBlock.Visibility = Visibility.Collapsed;

            string enteredPassword = PasswordBox.Password;
            // An empty entry is rejected before the settings file is read.
            if (string.IsNullOrEmpty(enteredPassword))
            {
                ShowError("Please enter a password");
                return;
            }

            var settings = _settingsService.LoadSettings();
            
            if (SettingsService.VerifyPassword(enteredPassword, settings.PasswordHash))
            {
                // Good password, navigate to configuration
                NavigationService?.Navigate(new ConfigurationView(_settingsService, false));
            }
            else
            {
                ShowError("Invalid password.");
                // The box is emptied and refocused so the next try starts clean.
                PasswordBox.Clear();
                PasswordBox.Focus();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // A new WebViewPage initializes WebView2 again and reloads the saved URL, rather than
            // resuming the earlier page.
            NavigationService?.Navigate(new WebViewPage(_settingsService));
        }

        private void ShowError(string message)
        {
            ErrorTextBlock.Text = message;
            ErrorTextBlock.Visibility = Visibility.Visible;
        }
    }
}
