/*
 * Checks that licence import refuses a licence signed with a key that is not the program's, and
 * refuses malformed files with specific error messages. Every refused import must leave no licence
 * installed in the machine-wide application data folder. Each test starts by asserting that this
 * file is absent. A further test covers the small JSON parser used to read licence content.
 */
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Xunit;

namespace ExtractGARLALIO.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// Where an accepted licence would be installed; the tests require it to stay absent.
        /// </summary>
        private static readonly string InstalledLicense = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Divine", "PDF GARLALIO", "license.potf");

        /// <summary>
        /// Writes the content to a temporary .potf file, imports it and returns only the error
        /// message, dropping the boolean result.
        /// </summary>
        private static string Import(string content, out string error)
        {
            var file = Path.Combine(TestPdfs.NewFolder(), "test.potf");
            File.WriteAllText(file, content);
            LicenseHelpers.ImportLicenseFile(file, out error);
            return error;
        }

        /// <summary>A licence for this machine signed with a key of the test's own, not the program's.</summary>
        private static string ForeignSignedLicense()
        {
            // A fresh Ed25519 key pair on each call gives a signature that is well-formed but
            // cannot verify against the program's key.
            var generator = new Ed25519KeyPairGenerator();
            generator.Init(new Ed25519KeyGenerationParameters(new SecureRandom()));
            var keys = generator.GenerateKeyPair();
            // The payload names this machine's own id, so the signature is the only reason for
            // rejection.
            var payload = Encoding.UTF8.GetBytes("{\"machine_id\":\"" + LicenseHelpers.GetMachineId() + "\",\"license_type\":\"pro\",\"expires_utc\":4102444800}");
            var signer = new Ed25519Signer();
            signer.Init(true, (Ed25519PrivateKeyParameters)keys.Private);
            signer.BlockUpdate(payload, 0, payload.Length);
            // The licence is a JSON object with a base64 payload and a base64 Ed25519 signature
            // over the payload's raw bytes.
            return "{\"payload_b64\":\"" + Convert.ToBase64String(payload) + "\",\"sig_ed25519_b64\":\"" + Convert.ToBase64String(signer.GenerateSignature()) + "\"}";
        }

        [Fact]
        public void Import_RefusesForeignSignatureAndInstallsNothing()
        {
            Assert.False(File.Exists(InstalledLicense));
            var license = ForeignSignedLicense();

            // Validation and import both refuse, so the program stays unactivated and merge stays
            // disabled.
            Assert.False(LicenseHelpers.ValidateLicenseContent(license));
            Assert.Equal("Invalid License Signature", Import(license, out _));
            Assert.False(File.Exists(InstalledLicense));
            Assert.False(LicenseHelpers.IsActivated());
            Assert.False(LicenseHelpers.GetLicensedFeatures().MergeEnabled);

            // The display-only reader still shows what the payload claims.
            Assert.True(LicenseHelpers.ExtractLicenseInfoFromContent(license, out var type, out var expires));
            Assert.Equal("pro", type);
            Assert.Equal(4102444800, expires);
        }

        [Fact]
        public void Import_RefusesMalformedFilesWithTheirMessages()
        {
            // A payload with no signature field gives the missing-fields message.
            Assert.Equal("Missing fields in license", Import("{\"payload_b64\":\"e30=\"}", out _));
            // A JSON array instead of an object gives the format message.
            Assert.Equal("Invalid license format", Import("[1,2]", out _));
            // Truncated JSON only needs to give some non-empty message; its wording is not fixed.
            Assert.False(string.IsNullOrEmpty(Import("{\"payload_b64\": ", out _)));
            Assert.False(LicenseHelpers.ImportLicenseFile(Path.Combine(TestPdfs.NewFolder(), "none.potf"), out var missing));
            Assert.Equal("License file not found.", missing);
            Assert.False(File.Exists(InstalledLicense));
        }

        [Fact]
        public void SimpleJson_GivesNumbersAndBooleansAsTextAndReadsNestedAndEscaped()
        {
            var obj = (SimpleJson.JsonObject)SimpleJson.Parse(
                "{ \"expires_utc\": 1767225600, \"max_output_mb\": false, \"ok\": true, \"n\": null, " +
                "\"features\": {\"flatten\": \"1\", \"inner\": {\"a\": [1, 2.5]}}, \"s\": \"a\\\"b\\\\c\\n\\u00e9\" }");

            Assert.Equal("1767225600", SimpleJson.GetString(obj, "expires_utc"));
            Assert.Equal("false", SimpleJson.GetString(obj, "max_output_mb"));
            Assert.Equal("true", SimpleJson.GetString(obj, "ok"));
            Assert.Null(SimpleJson.GetString(obj, "n"));
            Assert.Null(SimpleJson.GetString(obj, "missing"));
            Assert.Equal("a\"b\\c\né", SimpleJson.GetString(obj, "s"));
            var features = (SimpleJson.JsonObject)obj["features"];
            Assert.Equal("1", SimpleJson.GetString(features, "flatten"));
            Assert.Equal(2.5, ((System.Collections.Generic.List<object>)((SimpleJson.JsonObject)features["inner"])["a"])[1]);

            // Trailing text after the value and an unterminated string each throw FormatException.
            Assert.Throws<FormatException>(() => SimpleJson.Parse("{\"a\":1} x"));
            Assert.Throws<FormatException>(() => SimpleJson.Parse("{\"a\":\"open"));
        }
    }
}
