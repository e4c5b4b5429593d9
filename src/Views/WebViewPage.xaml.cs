/*
 * Shows the saved URL in a WebView2 browser and provides the hidden way back to settings. The URL
 * is read from settings when the page is built. When the control loads, a browser environment is
 * created with a fixed data folder, context menus, dev tools and the status bar are turned off,
 * a touch-filter script is registered for every new document and the page is opened. After every
 * completed navigation, a nearly invisible corner element is injected whose click posts
 * "open-settings" to the host, and the message handler then navigates the frame to
 * AuthenticationView.
 */
using KioskApp.Services;
using Microsoft.Web.WebView2.Core;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace KioskApp.Views
{
    public partial class WebViewPage : Page, INotifyPropertyChanged
    {
        private readonly SettingsService _settingsService;
        /// <summary>
        /// Filled once in the constructor and read by WebView_Loaded when it picks the address.
        /// </summary>
        private string _webUrl = string.Empty;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string WebUrl
        {
            get => _webUrl;
            set
            {
                _webUrl = value;
                OnPropertyChanged();
            }
        }

        public WebViewPage(SettingsService settingsService)
        {
            InitializeComponent();
            _settingsService = settingsService;
            DataContext = this;

            // Read at construction, so each new WebViewPage picks up the most recently saved URL.
            var settings = _settingsService.LoadSettings();
            WebUrl = settings.Url;
        }

        /// <summary>
        /// Initializes WebView2 for kiosk mode
        /// </summary>
        private async void WebView_Loaded(object sender, RoutedEventArgs e)
        {
            // Being async void, the handler must catch every failure itself, and it reports each
            // one in a message box.
            try
            {
                // Fixed path for full cleanup between runs
                // This path is always the same and can be deleted completely
                string userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "KioskApp",
                    "WebView2Data"
                );

                // Ensure the folder exists
                Directory.CreateDirectory(userDataFolder);

                // Creates the browser environment with a fixed temp folder
                // This folder can be fully deleted without side effects
                var environment = await CoreWebView2Environment.CreateAsync(
                    null,
                    userDataFolder
                );

                // Must finish before CoreWebView2 is used, since that property is null until then;
                // passing the environment applies the user data folder chosen above.
                await WebView.EnsureCoreWebView2Async(environment);

                // Optimized WebView2 configuration for kiosk mode
                WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                WebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                WebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                
                // NavigationCompleted
                WebView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

                // Navigate to configured URL
                if (!string.IsNullOrEmpty(WebUrl))
                {
                    // Inject JavaScript to filter phantom multi-touch gestures
                    string jsCode = @"
                    (function() {
                        let touchStartTime = 0;
                        let touchCount = 0;
        
                        document.addEventListener('touchstart', function(e) {
                            touchStartTime = Date.now();
                            touchCount = e.touches.length;
                        }, { passive: true });
        
                        document.addEventListener('touchend', function(e) {
                            let touchDuration = Date.now() - touchStartTime;
            
                            // Geste trop court (< 50ms) = probablement fantôme
                            if (touchDuration < 50 && touchCount > 1) {
                                e.preventDefault();
                                // Signaler à C# si besoin via window.chrome.webview.postMessage
                            }
                        }, { passive: false });
                    })();
                ";
                    
                    // Registered before Source is set, so it runs in every document that is
                    // created from then on, the configured page included. The last touchstart
                    // sets both the start time and the finger count: a second finger down at
                    // 10 ms and a lift at 40 ms gives 30 ms with two touches, so the default
                    // action is cancelled, while a lift at 80 ms passes. The touchend listener
                    // is non-passive because passive listeners cannot cancel.
                    await WebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(jsCode);

                    // The completion handler is attached before Source is set, so the first load
                    // also gets the settings element; a stored URL that the Uri constructor
                    // rejects throws into the generic catch below.
                    WebView.Source = new Uri(WebUrl);
                }
            }
            catch (WebView2RuntimeNotFoundException)
            {
                // Raised by environment creation when no WebView2 runtime is installed, because
                // the null browser folder means the installed runtime is used.
                MessageBox.Show(
                    " WebView2 runtime is not installed\n\n" +
                    "Please install it from:\n" +
                    "https://developer.microsoft.com/microsoft-edge/webview2/",
                    "Runtime WebView2 missing",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
            catch (UnauthorizedAccessException uaEx)
            {
                MessageBox.Show(
                    $"Error while accessing user data directory.\n\n" +
                    $"Details : {uaEx.Message}\n\n" +
                    $"Check app permissions",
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
        /// Called when page is loaded - injects invisible button
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Runs after every navigation, including failed ones. The script first removes any
            // earlier element with the same id, so repeated injection leaves a single 32x32
            // element fixed at the bottom-right; its z-index keeps it above page content and its
            // opacity of 0.01 keeps it nearly invisible.
            try
            {
                // Inject JavaScript to create invisible button at bottom-right
                string jsCode = @"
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
                ";

                // If this call throws, the subscription below is skipped for this navigation and
                // the error is ignored.
                await WebView.CoreWebView2.ExecuteScriptAsync(jsCode);

                // Listen for messages from JavaScript
                WebView.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                // Removing the handler before adding it keeps exactly one subscription across
                // navigations; otherwise each navigation would add another handler and one tap
                // would open several authentication pages.
                WebView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
            }
            catch (Exception)
            {
                // Silently ignore JavaScript errors
            }
        }

        /// <summary>
        /// Handles JavaScript messages
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // Only the exact string "open-settings" triggers navigation; other messages are
                // ignored, and a message that cannot be read as a string falls into the catch.
                string message = e.TryGetWebMessageAsString();
                if (message == "open-settings")
                {
                    // Return to main thread for UI
                    Dispatcher.Invoke(() =>
                    {
                        // Navigate to authentication view
                        NavigationService?.Navigate(new AuthenticationView(_settingsService));
                    });
                }
            }
            catch (Exception)
            {
                // Silently ignore
            }
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name, so the WebUrl setter raises a change for
        /// "WebUrl".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
