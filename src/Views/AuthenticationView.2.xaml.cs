/*
 * Password gate in front of the settings page, reached from the web page's hidden corner element.
 * The Validate button and Enter both run one check that reloads settings, compares the entered
 * password's hash with the stored one, and either opens ConfigurationView in edit mode or shows an
 * error and clears the field. Cancel returns to a new WebViewPage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KioskApp.Services;

namespace KioskApp.Views
{
    public partial class AuthenticationView : Page
    {
        private readonly SettingsService _settingsService;

        public AuthenticationView(SettingsService settingsService)
        {
            InitializeComponent();
            _settingsService = settingsService;

            // Focus automatique sur le champ mot de passe
            Loaded += (s, e) => PasswordBox.Focus();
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

        private void ValidatePassword()
        {
            ErrorTextBlock.Visibility = Visibility.Collapsed;

            string password = PasswordBox.Password;

            // An empty entry is rejected before any disk read or hashing.
            if (string.IsNullOrEmpty(password))
            {
                ShowError("Please enter a password");
                return;
            }

            // Settings are read again here rather than cached, so a hash saved by
            // ConfigurationView counts at the next attempt; VerifyPassword hashes the input and
            // compares hex strings ignoring case.
            var settings = _settingsService.LoadSettings();

            // Vérifier le mot de passe
            if (SettingsService.VerifyPassword(password, settings.PasswordHash))
            {
                // Accès autorisé - afficher le formulaire de configuration
                NavigationService?.Navigate(new ConfigurationView(_settingsService, isInitialSetup: false));
            }
            else
            {
                ShowError("Invalid password.");
                PasswordBox.Clear();
                PasswordBox.Focus();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Revenir à la page web
            NavigationService?.Navigate(new WebViewPage(_settingsService));
        }

        private void ShowError(string message)
        {
            ErrorTextBlock.Text = message;
            ErrorTextBlock.Visibility = Visibility.Visible;
        }
    }
}
