using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using KioskApp.Models;
using Newtonsoft.Json;

namespace KioskApp.Services
{
    public class SettingsService
    {
        /// <summary>
        /// Settings go under the roaming ApplicationData folder, while browser data uses
        /// LocalApplicationData.
        /// </summary>
        private static readonly string AppDataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "KioskApp"
        );

        private static readonly string SettingsFile = Path.Combine(AppDataFolder, "settings.json");

        /// <summary>
        /// The folder must exist before SaveSettings writes the file, since WriteAllText does not
        /// create directories.
        /// </summary>
        public SettingsService()
        {
            // Créer le dossier de l'application s'il n'existe pas
            if (!Directory.Exists(AppDataFolder))
            {
                Directory.CreateDirectory(AppDataFolder);
            }
        }

        /// <summary>
        /// Charger les paramètres depuis le fichier JSON
        /// </summary>
        public AppSettings LoadSettings()
        {
            // A missing, unreadable or malformed file, or the JSON literal null, all yield default
            // settings, which sends the app back to first-run setup.
            if (!File.Exists(SettingsFile))
                return new AppSettings();

            try
            {
                string json = File.ReadAllText(SettingsFile);
                return JsonConvert.DeserializeObject<AppSettings>(json) ?? new AppSettings();
            }
            catch
            {
                return new AppSettings();
            }
        }

        /// <summary>
        /// Sauvegarder les paramètres dans le fichier JSON
        /// </summary>
        public void SaveSettings(AppSettings settings)
        {
            string json = JsonConvert.SerializeObject(settings, Formatting.Indented);
            // The whole file is rewritten on each save.
            File.WriteAllText(SettingsFile, json);
        }

        /// <summary>
        /// Hasher un mot de passe avec SHA256
        /// </summary>
        public static string HashPassword(string password)
        {
            // The result is always 64 lowercase hex characters: 32 hash bytes, two digits each.
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] data = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
                StringBuilder builder = new StringBuilder();
                foreach (byte b in data)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Vérifier si le mot de passe correspond au hash
        /// </summary>
        public static bool VerifyPassword(string password, string hash)
        {
            // Vérification normale du mot de passe
            string passwordHash = HashPassword(password);
            // Case is ignored, so a stored hash in upper-case hex still matches; an empty stored
            // hash never matches, since HashPassword always returns 64 characters.
            return StringComparer.OrdinalIgnoreCase.Compare(passwordHash, hash) == 0;
        }
    }
}
