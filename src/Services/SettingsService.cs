/*
 * Stores AppSettings as indented JSON in a file under the roaming application data folder, and
 * turns passwords into SHA-256 hex strings for storage and comparison. Loading never throws: a
 * missing, unreadable or malformed file yields default settings whose IsConfigured is false, and
 * MainWindow then opens first-time setup.
 */
using KioskApp.Models;
using Newtonsoft.Json;
using System.IO;

namespace KioskApp.Services
{
    public class SettingsService
    {
        /// <summary>
        /// Static, so every instance uses the same folder and file path.
        /// </summary>
        private static readonly string AppDataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "KioskApp"
        );

        private static readonly string SettingsFile = Path.Combine(AppDataFolder, "settings.json");

        public SettingsService()
        {
            if (!Directory.Exists(AppDataFolder))
            {
                Directory.CreateDirectory(AppDataFolder);
            }
        }

        public AppSettings LoadSettings()
        {
            if (!File.Exists(SettingsFile))
            {
                return new AppSettings();
            }

            try
            {
                string json = File.ReadAllText(SettingsFile);
                // A file that holds the JSON literal null deserializes to null, so it also falls
                // back to defaults.
                return JsonConvert.DeserializeObject<AppSettings>(json) ?? new AppSettings();
            }
            catch
            {
                return new AppSettings();
            }
        }

        public void SaveSettings(AppSettings settings)
        {
            string json = JsonConvert.SerializeObject(settings, Formatting.Indented);
            // Overwrites the whole file, and any write error propagates to the caller.
            File.WriteAllText(SettingsFile, json);
        }

        public static string HashPassword(string password)
        {
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(password);
                byte[] hash = sha256.ComputeHash(bytes);
                
                var stringBuilder = new System.Text.StringBuilder();
                foreach (byte b in hash)
                {
                    // "x2" writes each of the 32 hash bytes as two lowercase hex digits, so byte
                    // 0x0A becomes "0a" and the result is always 64 characters long.
                    stringBuilder.Append(b.ToString("x2"));
                }
                return stringBuilder.ToString();
            }
        }

        public static bool VerifyPassword(string password, string hash)
        {
            string passwordHash = HashPassword(password);
            // Recomputes the hash and compares case-insensitively, so a stored hash written in
            // uppercase hex still matches.
            return StringComparer.OrdinalIgnoreCase.Compare(passwordHash, hash) == 0;
        }
    }
}
