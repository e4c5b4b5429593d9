/*
 * SettingsService with AppSettings, as every screen loads and saves through it. The settings
 * folder is fixed the first time SettingsService is used, so the static constructor points
 * ApplicationData (XDG_CONFIG_HOME on Linux) at a fresh temporary folder first; the real settings
 * file is never touched. All tests that share that file stay in this one class.
 */
using KioskApp.Models;
using KioskApp.Services;
using Xunit;

namespace KioskApp.Tests
{
    public class SettingsServiceTests
    {
        private static readonly string SettingsFile;

        static SettingsServiceTests()
        {
            string root = Path.Combine(Path.GetTempPath(), "KioskApp.Tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            SettingsFile = Path.Combine(root, "KioskApp", "settings.json");
        }

        [Fact]
        public void FirstRunSave_IsWhatTheNextStartLoads()
        {
            var saved = new AppSettings
            {
                Url = "https://example.org/kiosk",
                PasswordHash = SettingsService.HashPassword("admin"),
                IsConfigured = true
            };
            new SettingsService().SaveSettings(saved);

            var loaded = new SettingsService().LoadSettings();

            Assert.True(loaded.IsConfigured);
            Assert.Equal(saved.Url, loaded.Url);
            Assert.Equal(saved.PasswordHash, loaded.PasswordHash);
            Assert.True(SettingsService.VerifyPassword("admin", loaded.PasswordHash));
        }

        [Theory]
        [InlineData(null)]            // missing file
        [InlineData("{ \"Url\": ")]   // malformed JSON
        [InlineData("null")]          // JSON literal null
        public void LoadSettings_FallsBackToDefaults(string? content)
        {
            var service = new SettingsService();
            if (content == null)
            {
                File.Delete(SettingsFile);
            }
            else
            {
                File.WriteAllText(SettingsFile, content);
            }

            var settings = service.LoadSettings();

            Assert.False(settings.IsConfigured);
            Assert.Equal(string.Empty, settings.Url);
        }

        [Fact]
        public void HashPassword_IsLowercaseSha256HexOfUtf8()
        {
            Assert.Equal("46970bef70aced8123f0d5d094717e2a5cd412041e03b26376049fe65b2834a4",
                SettingsService.HashPassword("pässwörd"));
        }

        [Fact]
        public void VerifyPassword_AcceptsOnlyTheRightPassword()
        {
            string hash = SettingsService.HashPassword("secret");

            Assert.True(SettingsService.VerifyPassword("secret", hash));
            Assert.True(SettingsService.VerifyPassword("secret", hash.ToUpperInvariant()));
            Assert.False(SettingsService.VerifyPassword("Secret", hash));
            Assert.False(SettingsService.VerifyPassword("secret", string.Empty));
        }
    }
}
