/*
 * Hosts the kiosk in one frame. At startup it reads saved settings and shows either the web page
 * or first-run configuration, handing one shared SettingsService to the page. It also swallows
 * Alt+F4 and quits the application on Ctrl+Shift+Q.
 */
using System.Windows;
using System.Windows.Input;
using KioskApp.Services;
using KioskApp.Views;

namespace KioskApp
{
    public partial class MainWindow : Window
    {
        private readonly SettingsService _settingsService;

        public MainWindow()
        {
            InitializeComponent();
            _settingsService = new SettingsService();

            // Gestion des touches spéciales
            KeyDown += MainWindow_KeyDown;

            // Chargement initial
            LoadInitialPage();
        }

        private void LoadInitialPage()
        {
            var settings = _settingsService.LoadSettings();

            // IsConfigured is false when no settings file exists or it cannot be read, because
            // LoadSettings then returns a fresh AppSettings, so an unreadable file leads back to
            // first-run setup.
            if (settings.IsConfigured)
            {
                // Charger la page web en mode kiosque
                MainFrame.Navigate(new WebViewPage(_settingsService));
            }
            else
            {
                // Première configuration
                MainFrame.Navigate(new ConfigurationView(_settingsService, isInitialSetup: true));
            }
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Bloquer Alt+F4
            if ((e.Key == Key.F4 || (e.Key == Key.System && e.SystemKey == Key.F4)) &&
                (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                // With Alt held, F4 reaches the window as Key.System with SystemKey F4, so both
                // forms are checked, and marking it handled stops the default close.
                e.Handled = true;
            }

            // Ctrl+Shift+Q pour quitter (pour les administrateurs)
            if (e.Key == Key.Q &&
                (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
                (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                Application.Current.Shutdown();
            }
        }

        private void MainFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {

        }
    }
}
