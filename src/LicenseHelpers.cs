/*
 * Verifies and installs a signed license file and derives feature limits from it. A license is a
 * JSON wrapper holding a base64 payload and an Ed25519 signature over the payload's raw bytes.
 * ValidateLicenseContent checks that signature with the embedded public key, then checks the
 * payload's expiry and its machine_id against GetMachineId. ImportLicenseFile validates a chosen
 * file and copies it to a fixed path under the common application data folder. IsActivated and
 * GetLicensedFeatures read that file back and revalidate it on every call. Every public method
 * catches exceptions and reports failure through a false result, an error string or a fallback
 * value instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace ExtractGARLALIO
{
    internal static class LicenseHelpers
    {
        /// <summary>
        /// Base64 Ed25519 public key that ValidateLicenseContent decodes for each verification;
        /// only licenses signed with the matching private key pass.
        /// </summary>
        private const string PublicKeyBase64 =
            "Wnop0PZ0aDCs9FmZu4WzO52z+fBloKvPJzupUzJFRV0=";

        /// <summary>
        /// Returns the Windows MachineGuid from HKLM\SOFTWARE\Microsoft\Cryptography. It falls back
        /// to Environment.MachineName when the key or value is absent, blank or not a string, or
        /// when reading throws. A license's machine_id must equal whichever of these this machine
        /// yields, compared case-insensitively.
        /// </summary>
        public static string GetMachineId()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    // The ?. guards a missing subkey, and `as string` turns a non-string registry
                    // value into null so that it falls through to the machine name.
                    var val = key?.GetValue("MachineGuid") as string;
                    if (string.IsNullOrWhiteSpace(val))
                        return Environment.MachineName;
                    return val;
                }
            }
            catch
            {
                return Environment.MachineName;
            }
        }

        /// <summary>
        /// True only when the installed license file exists and passes full validation: signature,
        /// expiry and machine match. Any read error counts as not activated. Because the file is
        /// reread on each call, deleting or replacing it changes the result on the next call.
        /// </summary>
        public static bool IsActivated()
        {
            try
            {
                var common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var licensePath = Path.Combine(common, "Divine", "PDF GARLALIO", "license.potf");
                if (!File.Exists(licensePath)) return false;
                var content = File.ReadAllText(licensePath);
                return ValidateLicenseContent(content);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Validates the file before touching the install folder, so a license that fails
        /// validation never overwrites the installed one. On success the file is copied over any
        /// existing license.potf. error carries either the validation message or the exception
        /// text.
        /// </summary>
        public static bool ImportLicenseFile(string path, out string error)
        {
            error = null;
            try
            {
                if (!File.Exists(path))
                {
                    error = "License file not found.";
                    return false;
                }
                var content = File.ReadAllText(path);
                if (!ValidateLicenseContent(content, out error)) return false;
                var common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var dir = Path.Combine(common, "Divine", "PDF GARLALIO");
                // CreateDirectory does nothing when the folder already exists, so first imports
                // and re-imports follow the same path.
                Directory.CreateDirectory(dir);
                var target = Path.Combine(dir, "license.potf");
                File.Copy(path, target, true);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Convenience overload that discards the error message.
        /// </summary>
        public static bool ValidateLicenseContent(string content)
        {
            string error;
            return ValidateLicenseContent(content, out error);
        }

        public static bool ValidateLicenseContent(string content, out string error)
        {
            error = null;
            try
            {
                // The wrapper must be a JSON object with payload_b64 and sig_ed25519_b64; anything
                // else returns false with a message. Bad base64 in either field throws
                // FormatException, which the catch below turns into the error text.
                var wrapper = SimpleJson.Parse(content) as SimpleJson.JsonObject;
                if (wrapper == null) { error = "Invalid license format"; return false; }
                var payload_b64 = SimpleJson.GetString(wrapper, "payload_b64");
                var sig_b64 = SimpleJson.GetString(wrapper, "sig_ed25519_b64");
                if (string.IsNullOrWhiteSpace(payload_b64) || string.IsNullOrWhiteSpace(sig_b64)) { error = "Missing fields in license"; return false; }

                var payloadBytes = Convert.FromBase64String(payload_b64);
                var sig = Convert.FromBase64String(sig_b64);
                var pub = Convert.FromBase64String(PublicKeyBase64);

                // Verification runs over the decoded payload bytes exactly as stored, before any
                // JSON parsing, so the parsed text is the signed text. Changing even whitespace
                // inside the payload makes the check fail. Init(false, ...) puts the signer in
                // verify mode.
                var verifier = new Ed25519Signer();
                verifier.Init(false, new Ed25519PublicKeyParameters(pub, 0));
                verifier.BlockUpdate(payloadBytes, 0, payloadBytes.Length);
                if (!verifier.VerifySignature(sig)) { error = "Invalid License Signature"; return false; }

                var payloadJson = Encoding.UTF8.GetString(payloadBytes);
                var payload = SimpleJson.Parse(payloadJson) as SimpleJson.JsonObject;
                if (payload == null) { error = "Invalid payload JSON"; return false; }
                var licensedMachine = SimpleJson.GetString(payload, "machine_id");
                var expiresStr = SimpleJson.GetString(payload, "expires_utc");

                // Expiry is optional: a missing, unparseable or non-positive expires_utc means the
                // license never expires. Otherwise it is read as Unix seconds in UTC, and the
                // license stays valid through that second. For example, expires_utc 1000 passes at
                // now 1000 and fails at 1001.
                if (!string.IsNullOrWhiteSpace(expiresStr))
                {
                    if (long.TryParse(expiresStr, out var expUnix) && expUnix > 0)
                    {
                        var nowUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        if (nowUnix > expUnix) { error = "License expired."; return false; }
                    }
                }

                // Checked after expiry, so a license that is both expired and for another machine
                // reports expiry.
                if (string.IsNullOrWhiteSpace(licensedMachine))
                {
                    error = "Missing machine id in license payload";
                    return false;
                }
                var mid = GetMachineId();
                if (!string.Equals(mid, licensedMachine, StringComparison.OrdinalIgnoreCase))
                {
                    error = "License not valid for this machine";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        // -------------------------
        // Feature-gating helpers
        // -------------------------
        public class LicenseFeatures
        {
            /// <summary>
            /// 500 in the defaults, and at least 1 when taken from a license's max_output_mb.
            /// </summary>
            public int MaxOutputMb { get; set; }
            public bool Flatten { get; set; }
            public bool Compress { get; set; }
            public bool Dedupe { get; set; }
            // True when merging is allowed
            public bool MergeEnabled { get; set; }
        }

        /// <summary>
        /// Reads license_type and expires_utc from the payload without checking signature, expiry
        /// or machine. It returns true once the payload decodes to a JSON object. expiresUtc stays
        /// 0 when the field is missing or not a whole number, because TryParse writes 0 on failure.
        /// </summary>
        public static bool ExtractLicenseInfoFromContent(string content, out string licenseType, out long expiresUtc)
        {
            licenseType = null;
            expiresUtc = 0;
            try
            {
                var wrapper = SimpleJson.Parse(content) as SimpleJson.JsonObject;
                if (wrapper == null) return false;
                var payload_b64 = SimpleJson.GetString(wrapper, "payload_b64");
                if (string.IsNullOrWhiteSpace(payload_b64)) return false;
                var payloadBytes = Convert.FromBase64String(payload_b64);
                var payloadJson = Encoding.UTF8.GetString(payloadBytes);
                var payload = SimpleJson.Parse(payloadJson) as SimpleJson.JsonObject;
                if (payload == null) return false;
                var lt = SimpleJson.GetString(payload, "license_type");
                var exp = SimpleJson.GetString(payload, "expires_utc");
                licenseType = lt;
                if (!string.IsNullOrWhiteSpace(exp)) long.TryParse(exp, out expiresUtc);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns the installed license's feature limits. When there is no valid license or no
        /// features object, it returns defaults: MaxOutputMb 500, with Flatten, Compress, Dedupe
        /// and MergeEnabled all false. The file is fully validated first, then the payload is
        /// decoded again to read the features.
        /// </summary>
        public static LicenseFeatures GetLicensedFeatures()
        {
            var defaults = new LicenseFeatures
            {
                MaxOutputMb = 500,
                Flatten = false,
                Compress = false,
                Dedupe = false
            };
            try
            {
                var common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var licensePath = Path.Combine(common, "Divine", "PDF GARLALIO", "license.potf");
                if (!File.Exists(licensePath))
                {
                    // No license -> no features
                    return defaults;
                }
                var content = File.ReadAllText(licensePath);
                if (!ValidateLicenseContent(content)) return defaults;
                try
                {
                    var wrapper = SimpleJson.Parse(content) as SimpleJson.JsonObject;
                    if (wrapper == null) return defaults;
                    var payload_b64 = SimpleJson.GetString(wrapper, "payload_b64");
                    if (!string.IsNullOrWhiteSpace(payload_b64))
                    {
                        var payloadBytes = Convert.FromBase64String(payload_b64);
                        var payloadJson = Encoding.UTF8.GetString(payloadBytes);
                        var payload = SimpleJson.Parse(payloadJson) as SimpleJson.JsonObject;
                        if (payload == null) return defaults;

                        // Locates the features object by scanning the raw payload text. It takes
                        // the first "features" key (ignoring case), then the first ':' and the
                        // first '{' after it, and counts brace depth until it returns to zero. For
                        // {"features":{"x":{"y":1}}} the depth goes 1, 2, 1, 0, and the substring
                        // {"x":{"y":1}} includes the closing brace. Braces inside string values
                        // are counted as well.
                        const string needle = "\"features\"";
                        var fidx = payloadJson.IndexOf(needle, StringComparison.OrdinalIgnoreCase);
                        SimpleJson.JsonObject featuresObj = null;
                        if (fidx >= 0)
                        {
                            int colon = payloadJson.IndexOf(':', fidx + needle.Length);
                            if (colon >= 0)
                            {
                                int brace = payloadJson.IndexOf('{', colon);
                                if (brace >= 0)
                                {
                                    int p = brace; int depth = 0;
                                    int end = p;
                                    for (; end < payloadJson.Length; end++)
                                    {
                                        var ch = payloadJson[end];
                                        if (ch == '{') depth++;
                                        else if (ch == '}') { depth--; if (depth == 0) { end++; break; } }
                                    }
                                    // If the braces never balance, end reaches the text length and
                                    // the rest of the text goes to the parser, which may yield
                                    // null and fall through to the next step.
                                    if (end > p)
                                    {
                                        var objText = payloadJson.Substring(p, end - p);
                                        featuresObj = SimpleJson.Parse(objText) as SimpleJson.JsonObject;
                                    }
                                }
                            }
                        }

                        // Fallback when the scan found no object: if GetString yields text wrapped
                        // in braces, that text is parsed as the features object.
                        if (featuresObj == null)
                        {
                            var featuresStr = SimpleJson.GetString(payload, "features");
                            if (!string.IsNullOrWhiteSpace(featuresStr) && featuresStr.StartsWith("{") && featuresStr.EndsWith("}"))
                                featuresObj = SimpleJson.Parse(featuresStr) as SimpleJson.JsonObject;
                        }

                        var f = new LicenseFeatures();
                        if (featuresObj == null) return defaults;

                        // Helper: read string token and determine merge enabled
                        try
                        {
                            // max_output_mb could be boolean false or number
                            var maxTok = SimpleJson.GetString(featuresObj, "max_output_mb");
                            // The token false disables merging and keeps the 500 default. Any
                            // other value enables merging. A number sets the limit, clamped to at
                            // least 1. A null token parses as "0" and becomes 1. Text that is not
                            // an integer throws into the catch, which gives 500 with merging
                            // enabled.
                            if (!string.IsNullOrWhiteSpace(maxTok) && maxTok.Equals("false", StringComparison.OrdinalIgnoreCase))
                            {
                                // merge not allowed at all
                                f.MergeEnabled = false;
                                f.MaxOutputMb = defaults.MaxOutputMb;
                            }
                            else
                            {
                                f.MergeEnabled = true;
                                f.MaxOutputMb = Math.Max(1, int.Parse(maxTok ?? "0"));
                            }
                        }
                        catch
                        {
                            f.MaxOutputMb = defaults.MaxOutputMb;
                            f.MergeEnabled = true;
                        }

                        // booleans may be booleans or string tokens
                        try
                        {
                            // Each flag is parsed in its own try, so a bad value falls back to its
                            // own default without affecting the other flags.
                            f.Flatten = ParseBoolToken(SimpleJson.GetString(featuresObj, "flatten"), defaults.Flatten);
                        }
                        catch { f.Flatten = defaults.Flatten; }

                        try
                        {
                            f.Compress = ParseBoolToken(SimpleJson.GetString(featuresObj, "compress"), defaults.Compress);
                        }
                        catch { f.Compress = defaults.Compress; }

                        try
                        {
                            f.Dedupe = ParseBoolToken(SimpleJson.GetString(featuresObj, "dedupe"), defaults.Dedupe);
                        }
                        catch { f.Dedupe = defaults.Dedupe; }

                        return f;
                    }
                }
                catch
                {
                    // ignore and fall back to defaults
                }
                // Reached when payload_b64 is blank or an inner step threw.
                return defaults;
            }
            catch
            {
                return defaults;
            }
        }

        /// <summary>
        /// Accepts true/false and 1/0 after trimming, in any case. Blank input or any other text,
        /// such as "yes", returns the given default.
        /// </summary>
        private static bool ParseBoolToken(string token, bool @default)
        {
            if (string.IsNullOrWhiteSpace(token)) return @default;
            token = token.Trim().ToLowerInvariant();
            if (token == "true" || token == "1") return true;
            if (token == "false" || token == "0") return false;
            if (bool.TryParse(token, out var b)) return b;
            return @default;
        }
    }
}
