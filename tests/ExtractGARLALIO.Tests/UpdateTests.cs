/*
 * Tests the update check against a minimal HTTP server on loopback that answers one request with a
 * JSON manifest and then closes, and tests the skipped-version preference. The cases expect 1.2.0
 * to count as newer and 1.0.0 and 0.9.5 not to, so the program's own version must lie in that
 * range.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ExtractGARLALIO.Tests
{
    public class UpdateTests
    {
        /// <summary>Serves one manifest on 127.0.0.1 for one request, and returns its address.</summary>
        private static string ServeOnce(string manifest)
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var buffer = new byte[4096];
                    // The request is read once and its content ignored; any request gets the same
                    // manifest.
                    stream.Read(buffer, 0, buffer.Length);
                    var body = Encoding.UTF8.GetBytes(manifest);
                    // Content-Length and Connection: close tell the client where the body ends.
                    var head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
                // The listener stops after one client, so only one request can be served.
                listener.Stop();
            });
            return $"http://127.0.0.1:{port}/manifest.json";
        }

        private static string Manifest(string version, bool mandatory) =>
            "{\"version\":\"" + version + "\",\"mandatory\":" + (mandatory ? "true" : "false") + ",\"download_url\":\"http://127.0.0.1/get\",\"notes\":\"Fixes\"}";

        [Fact]
        public async Task Check_NewerManifestVersionIsAnUpdateWithItsFields()
        {
            var result = await UpdateService.CheckForUpdatesAsync(ServeOnce(Manifest("1.2.0", true)));

            Assert.True(result.IsUpdateAvailable);
            Assert.True(result.Mandatory);
            Assert.Equal("1.2.0", result.LatestVersion);
            Assert.Equal("http://127.0.0.1/get", result.DownloadUrl);
            Assert.Equal("Fixes", result.Notes);
        }

        [Theory]
        [InlineData("1.0.0")]
        [InlineData("0.9.5")]
        public async Task Check_EqualOrOlderVersionIsNoUpdate(string version)
        {
            var result = await UpdateService.CheckForUpdatesAsync(ServeOnce(Manifest(version, false)));

            Assert.False(result.IsUpdateAvailable);
        }

        [Fact]
        public async Task Check_UnreachableServerGivesNoResult()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping right after binding leaves a port with nothing listening, so the connection
            // is refused and the check must throw instead of returning a result.
            listener.Stop();

            await Assert.ThrowsAnyAsync<Exception>(() => UpdateService.CheckForUpdatesAsync($"http://127.0.0.1:{port}/manifest.json"));
        }

        [Fact]
        public void SkippedVersionIsSkippedUntilCleared()
        {
            try
            {
                // The skip is stored, so it is cleared in the finally block to keep it from
                // reaching other tests.
                UpdatePreference.SkipVersion("1.2.0");
                Assert.True(UpdatePreference.ShouldSkipUpdate("1.2.0"));
                // Only the exact skipped version is skipped; a newer one such as 1.3.0 is still
                // offered.
                Assert.False(UpdatePreference.ShouldSkipUpdate("1.3.0"));
                UpdatePreference.ClearPreference();
                Assert.False(UpdatePreference.ShouldSkipUpdate("1.2.0"));
            }
            finally { UpdatePreference.ClearPreference(); }
        }
    }
}
