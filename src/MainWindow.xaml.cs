/*
 * Hosts the kiosk's single navigation frame in a borderless, maximized window and creates the one
 * SettingsService that every page shares. The first page is chosen from the saved IsConfigured
 * flag. Window-level key handling swallows Alt+F4 and quits the application on Ctrl+Shift+Q.
 */
using KioskApp.Services;
using KioskApp.Views;
using System.Windows;
using System.Windows.Input;

namespace KioskApp;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Passed to each page, so all of them read and write the same settings file.
    /// </summary>
    private readonly SettingsService _settingsService;

    public MainWindow()
    {
        InitializeComponent();
        _settingsService = new SettingsService();
        this.KeyDown += MainWindow_KeyDown;

        LoadInitialPage();
    }

    private void LoadInitialPage()
    {
        var settings = _settingsService.LoadSettings();

        if (settings.IsConfigured)
        {
            // Settings already exist, go directly to browser
            MainFrame.Navigate(new WebViewPage(_settingsService));
        }
        else
        {
            // First launch, show configuration
            MainFrame.Navigate(new ConfigurationView(_settingsService, isInitialSetup: true));
        }
    }

    /// <summary>
    /// While Alt is held, WPF reports F4 as Key.System with the real key in SystemKey, so both
    /// forms are checked; marking the event handled keeps the window open.
    /// </summary>
    private void MainWindow_KeyDown(object sender, KeyEventArgs e)
    {
        // Block Alt+F4
        if ((e.Key == Key.F4 || (e.Key == Key.System && e.SystemKey == Key.F4)) &&
            (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
        {
            e.Handled = true;
        }

        // Closes app with Ctrl+Shift+Q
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
