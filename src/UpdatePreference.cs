using System;
using System.IO;

namespace ExtractGARLALIO
{
    /// <summary>
    /// Remembers the one update version the user chose to skip, in a small file under the
    /// user's application data folder.
    /// </summary>
    internal static class UpdatePreference
    {
        private static string PreferencePath
        {
            get
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(appData, "Divine", "PDF GARLALIO", "skipped_version.txt");
            }
        }

        public static void SkipVersion(string version)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PreferencePath));
            File.WriteAllText(PreferencePath, version ?? string.Empty);
        }

        /// <summary>
        /// True only when the saved version is exactly the given one; an unreadable file counts as
        /// no preference.
        /// </summary>
        public static bool ShouldSkipUpdate(string version)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(version) || !File.Exists(PreferencePath)) return false;
                return string.Equals(File.ReadAllText(PreferencePath).Trim(), version.Trim(), StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }

        public static void ClearPreference()
        {
            try { if (File.Exists(PreferencePath)) File.Delete(PreferencePath); } catch { }
        }
    }
}
