using System;
using System.Configuration;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace ExtractGARLALIO
{
    /// <summary>
    /// Reads the update manifest (version, mandatory, download_url, notes) from the address in
    /// App.config's UpdateManifestUrl and compares its version with the running assembly's.
    /// </summary>
    internal static class UpdateService
    {
        public static Task<UpdateResult> CheckForUpdatesAsync()
        {
            return CheckForUpdatesAsync(ConfigurationManager.AppSettings["UpdateManifestUrl"]);
        }

        /// <summary>
        /// Returns null when no address is set. A server that can't be reached or a manifest that
        /// can't be read throws; MainForm treats both the same as no result.
        /// </summary>
        public static async Task<UpdateResult> CheckForUpdatesAsync(string manifestUrl)
        {
            if (string.IsNullOrWhiteSpace(manifestUrl)) return null;

            string json;
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                json = await client.GetStringAsync(manifestUrl).ConfigureAwait(false);
            }

            var manifest = SimpleJson.Parse(json) as SimpleJson.JsonObject;
            if (manifest == null) throw new FormatException("Update manifest is not a JSON object.");
            var latest = Version.Parse(SimpleJson.GetString(manifest, "version"));
            var current = Assembly.GetExecutingAssembly().GetName().Version;

            return new UpdateResult
            {
                IsUpdateAvailable = latest > current,
                Mandatory = string.Equals(SimpleJson.GetString(manifest, "mandatory"), "true", StringComparison.OrdinalIgnoreCase),
                LatestVersion = latest.ToString(),
                DownloadUrl = SimpleJson.GetString(manifest, "download_url"),
                Notes = SimpleJson.GetString(manifest, "notes")
            };
        }
    }
}
