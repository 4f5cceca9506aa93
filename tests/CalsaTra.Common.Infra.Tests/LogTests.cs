/*
 * Checks the log helpers that strip personal details from text, and the redactor for HTTP request
 * headers. It also checks that the Serilog adapter writes a version header and then lines tagged
 * with the level and the context given to Init. The adapter test writes a real file into a temp
 * folder, which is deleted when the test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using CalsaTra.Common.Infra.Log;

namespace CalsaTra.Common.Infra.Tests
{
    public class LogTests
    {
        [Fact]
        public void HideFilePaths_KeepsOnlyTheFileName()
        {
            // The user folder must disappear while the file name stays.
            var result = Depersonalizer.HideFilePaths("Cannot open C:/Users/john.doe/AppData/db.litedb now");

            Assert.DoesNotContain("john.doe", result);
            Assert.EndsWith("db.litedb now", result);
            // Only the shape of the bracketed, possibly negative number is checked, not its value.
            Assert.Matches(@"\[-?\d+\]", result);
        }

        [Fact]
        public void HideIpAddresses_ReplacesEachAddress()
        {
            // Each of the two addresses is expected to be replaced, while the two-part version
            // "1.2" is left alone.
            var result = "Tunnel 10.8.0.12 via 203.0.113.254 failed, version 1.2".HideIpAddresses();

            Assert.DoesNotContain("10.8.0.12", result);
            Assert.DoesNotContain("203.0.113.254", result);
            // Splitting on the marker gives one more piece than there are markers: 3 pieces minus
            // 1 = 2 replacements.
            Assert.Equal(2, result.Split("[IP:").Length - 1);
            Assert.EndsWith("failed, version 1.2", result);
        }

        [Fact]
        public void Depersonalizer_NullMessage()
        {
            // Null input yields the text "[]" instead of throwing.
            Assert.Equal("[]", Depersonalizer.HideFilePaths(null));
            Assert.Equal("[]", Depersonalizer.HideIpAddresses(null));
        }

        [Fact]
        public void SensitiveHeaderRedactor_RedactsTwoFactorTokensOnly()
        {
            var request = new HttpRequestMessage();
            request.Headers.Add("x-2fa-token", "123456");
            // The two token headers differ in case and name, and both are expected to be redacted.
            request.Headers.Add("X-2Fa-Setup-Token", "abc");
            request.Headers.Add("Accept", new[] { "application/json", "text/plain" });

            var redacted = SensitiveHeaderRedactor.Redact(request.Headers);

            Assert.Equal(SensitiveHeaderRedactor.RedactedMarker, redacted["x-2fa-token"]);
            Assert.Equal(SensitiveHeaderRedactor.RedactedMarker, redacted["X-2Fa-Setup-Token"]);
            // A header with several values is kept, its values joined with ", ".
            Assert.Equal("application/json, text/plain", redacted["Accept"]);
        }

        [Fact]
        public void SerilogAdapter_WritesHeaderThenContextualLines()
        {
            using var folder = new TempFolder();
            var provider = new SerilogInstanceProvider(
                new SerilogInstanceProvider.Options(Path.Combine(folder.Path, "service.log"), 1_000_000, 3), new Version(2, 5, 1));
            var log = new SerilogAdapter(provider);
            log.Init("Vpn");

            log.Warn("reconnecting");
            // Dispose is awaited, so the file is complete before it is read.
            log.Dispose().Wait();

            // Single also checks that exactly one file was created.
            var lines = File.ReadAllLines(Directory.GetFiles(folder.Path).Single());
            Assert.Equal("Starting log file. App version 2.5.1", lines[0]);
            // Only the end of the line is compared, since its start is not fixed by the test.
            Assert.EndsWith("[WRN] Vpn: reconnecting", lines[1]);
        }
    }
}
