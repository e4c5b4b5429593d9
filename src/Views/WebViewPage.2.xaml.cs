/*
 * Kiosk browser page. It reads the saved URL into a bindable WebUrl, and once the control loads it
 * creates a WebView2 environment with its own data folder, turns off context menus, dev tools and
 * the status bar, and navigates to that URL. After every completed navigation it injects a small,
 * nearly transparent element in the bottom-right corner whose click posts 'open-settings' to the
 * host, and that message sends the frame to AuthenticationView. Initialization errors are reported
 * in message boxes, while script and message errors are swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using KioskApp.Services;

namespace KioskApp.Views
{
    public partial class WebViewPage : Page, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly SettingsService _settingsService;

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        private string _webUrl = string.Empty;
        public string WebUrl
        {
            get => _webUrl;
            set
            {
                _webUrl = value;
                OnPropertyChanged(nameof(WebUrl));
            }
        }

        public WebViewPage(SettingsService settingsService)
        {
            InitializeComponent();
            _settingsService = settingsService;

            // Setting DataContext to the page itself lets XAML bindings resolve WebUrl, and the
            // PropertyChanged raised when the setter runs in the constructor updates them.
            DataContext = this;

            // Charger l'URL depuis les paramètres
            var settings = _settingsService.LoadSettings();
            WebUrl = settings.Url;
        }

        /// <summary>
        /// Being async void, exceptions after an await would reach no caller, so each is caught
        /// below and shown to the user.
        /// </summary>
        private async void WebView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Spécifier explicitement le dossier pour les données WebView2
                string userDataFolder = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "KioskApp",
                    "WebView2Data"
                );

                // Créer le dossier s'il n'existe pas
                System.IO.Directory.CreateDirectory(userDataFolder);

                // Initialiser WebView2 avec le dossier utilisateur
                var webViewEnvironment = await CoreWebView2Environment.CreateAsync(
                    null,
                    userDataFolder,
                    null
                );

                // CoreWebView2 is available only after this completes, so the settings and event
                // wiring below must follow it.
                await WebView.EnsureCoreWebView2Async(webViewEnvironment);

                // Désactiver les fonctionnalités de développement
                WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                WebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                WebView.CoreWebView2.Settings.IsStatusBarEnabled = false;

                // Écouter les événements de navigation
                WebView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                // The handler is attached before Source is set so the first page also gets the
                // injected element; an empty URL leaves the view blank, and a malformed one throws
                // from new Uri into the general catch.
                if (!string.IsNullOrEmpty(WebUrl))
                {
                    WebView.Source = new Uri(WebUrl);
                }
            }
            catch (WebView2RuntimeNotFoundException)
            {
                MessageBox.Show(
                    " WebView2 runtime is not installed\n\n" +
                    "Please install it from:\n" +
                    "https://developer.microsoft.com/microsoft-edge/webview2/",
                    "Runtime WebView2 missing",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show(
                    "Error while accessing user data directory.\n\n" +
                    $"Details : {ex.Message}\n\n" +
                    "Check app permissions",
                    "Permissions error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Error while initializing the browser :\n\n{ex.Message}\n\n" +
                    $"Error type : {ex.GetType().Name}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }

        /// <summary>
        /// Runs after each navigation without checking whether it succeeded, so an error page also
        /// gets the element.
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Injecter le bouton d'accès en bas à droite
            try
            {
                // The script first removes any element with the same id, so repeated runs on one
                // document leave a single 32-pixel corner target at z-index 999999.
                await WebView.CoreWebView2.ExecuteScriptAsync(@"
                    (function() {
                        // Supprimer l'ancien bouton s'il existe
                        var oldBtn = document.getElementById('kiosk-secret-button');
                        if (oldBtn) oldBtn.remove();

                        // Créer le bouton invisible
                        var btn = document.createElement('div');
                        btn.id = 'kiosk-secret-button';
                        btn.style.position = 'fixed';
                        btn.style.bottom = '0px';
                        btn.style.right = '0px';
                        btn.style.width = '32px';
                        btn.style.height = '32px';
                        btn.style.backgroundColor = 'transparent';
                        btn.style.cursor = 'default';
                        btn.style.zIndex = '999999';
                        btn.style.opacity = '0.01';
                        
                        // Événement de clic
                        btn.addEventListener('click', function() {
                            window.chrome.webview.postMessage('open-settings');
                        });
                        
                        document.body.appendChild(btn);
                    })();
                ");
                // Écouter les messages du JavaScript
                WebView.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                // Removing before adding keeps exactly one subscription even though this handler
                // runs on every navigation.
                WebView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
            }
            catch (Exception)
            {
                // Silencieux en production
            }
        }

        private void CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                string message = e.TryGetWebMessageAsString();
                // Any other string is ignored, and exceptions from reading the message are
                // swallowed by the catch.
                if (message == "open-settings")
                {
                    // Utiliser Dispatcher pour s'assurer qu'on est sur le thread UI
                    this.Dispatcher.Invoke(() =>
                    {
                        // A fresh AuthenticationView is created each time, sharing the same
                        // SettingsService.
                        NavigationService?.Navigate(new AuthenticationView(_settingsService));
                    });
                }
            }
            catch (Exception)
            {
                // Silencieux en production
            }
        }

        /// <summary>
        /// CallerMemberName supplies the caller's name when none is passed; WebUrl passes it
        /// explicitly with nameof.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
