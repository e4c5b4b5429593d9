/*
 * Persisted kiosk state: target URL, password hash and first-run flag.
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
