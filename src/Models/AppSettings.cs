/*
 * Shape saved to and loaded from the settings file; its defaults mean the kiosk is not yet
 * configured.
 */
namespace KioskApp.Models
{
    public class AppSettings
    {
        public string Url { get; set; } = string.Empty;
        public string PasswordHash { get; set; } = string.Empty;
        public bool IsConfigured { get; set; } = false;
    }
}
