/*
 * Sets up the PrineVan engine in a temporary tree and enables file protection with a quarantine
 * folder and a file system driver. It then checks how a file written into the watched Downloads
 * folder is scanned, quarantined, listed and restored. The callbacks are set before Start, and
 * Dispose stops, uninstalls and disables in turn before deleting the tree. OnScanEnd completes a
 * TaskCompletionSource that Download awaits. OnMalwareDetected records that it fired and asks for
 * quarantine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Engine = PrineVan.PrineVan;

namespace PrineVan.Tests;

/// <summary>
/// Drives file protection in the order the service's ThreatProtectAdapter does; a "download" is a
/// file written to the engine's watched Downloads folder.
/// </summary>
public sealed class FileProtectionTests : IDisposable
{
    private readonly DirectoryInfo _root = Directory.CreateTempSubdirectory("prinevan-");
    private readonly string _downloads;
    private readonly string _quarantine;
    private readonly Engine _sdk;
    private readonly FileProtection _fp;
    /// <summary>
    /// Only the first scan end completes it, since TrySetResult ignores later ones.
    /// RunContinuationsAsynchronously keeps the awaiting test code from running inside the engine's
    /// callback.
    /// </summary>
    private readonly TaskCompletionSource<(FileInfo info, List<ScanResult> results)> _scanEnded =
        new(TaskCreationOptions.RunContinuationsAsynchronously);
    private bool _malwareDetected;

    public FileProtectionTests()
    {
        var writable = Path.Combine(_root.FullName, "ThreatProtect");
        _downloads = Path.Combine(writable, "Downloads");
        _quarantine = Path.Combine(_root.FullName, "Quarantine");
        // Only the writable folder is created here. WriteAllText into Downloads needs that folder
        // to exist, so the tests rely on the engine creating it.
        Directory.CreateDirectory(writable);

        _sdk = new Engine(writable, AppContext.BaseDirectory)
        {
            OnTokenError = _ => { },
            OnLogEvent = (_, _, _, _, _) => { }
        };
        _sdk.SetApiToken("token");
        _sdk.SetApiUrl("https://tp.calsatra.example");
        _fp = _sdk.EnableFileProtection(_quarantine, "CalsaTraDownloadProtectDriver", "320002");
        _fp.InstallFileSystemDriver();
        // Returning Action.Quarantine moves the detected file away; the first test checks this by
        // the download path no longer existing.
        _fp.OnMalwareDetected = (_, _) =>
        {
            _malwareDetected = true;
            return Action.Quarantine;
        };
        _fp.OnScanEnd = (info, results) => _scanEnded.TrySetResult((info, results));
        _fp.Start();
        _fp.AllowFileUpload(false);
        _fp.EnableMlModel();
        _fp.EnableScanner(Scanner.Hash, true);
    }

    public void Dispose()
    {
        _fp.Stop();
        _fp.UninstallFileSystemDriver();
        _fp.Disable();
        _sdk.Dispose();
        _root.Delete(true);
    }

    /// <summary>
    /// Joins three pieces into the standard antivirus test string, which never appears as one
    /// literal in this source. The tests expect content holding it to scan as Malware.
    /// </summary>
    private static string TestString() =>
        string.Concat("X5O!P%@AP[4\\PZX54(P^)7CC)7}$", "EICAR-STANDARD-", "ANTIVIRUS-TEST-FILE!$H+H*");

    /// <summary>
    /// Writes the file and waits at most 10 seconds for the scan result. A second call on the same
    /// instance would get the first result again, because the source completes only once.
    /// </summary>
    private async Task<(FileInfo info, List<ScanResult> results)> Download(string name, string content)
    {
        File.WriteAllText(Path.Combine(_downloads, name), content);
        return await _scanEnded.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Theory]
    [InlineData(true, ScanStatus.Malware)]
    [InlineData(false, ScanStatus.Clean)]
    public async Task DownloadIsScannedAndMalwareQuarantined(bool holdsTestString, ScanStatus expected)
    {
        var content = holdsTestString ? $"header {TestString()} trailer" : "an ordinary text file";

        var (info, results) = await Download("download.txt", content);

        var path = Path.Combine(_downloads, "download.txt");
        Assert.Equal(path, info.FilePath);
        var result = Assert.Single(results);
        Assert.Equal(expected, result.Status);
        // FileSize must equal the character count. This holds because both contents are ASCII and
        // WriteAllText writes UTF-8 without a byte order mark.
        Assert.Equal((ulong)content.Length, result.FileSize);
        Assert.Equal(holdsTestString, result.Details.UserMessage.Length > 0);
        Assert.Equal(holdsTestString, _malwareDetected);
        Assert.Equal(!holdsTestString, File.Exists(path));
    }

    [Fact]
    public async Task QuarantinedFileIsListedAndRestored()
    {
        var content = TestString();
        var (info, _) = await Download("setup.exe", content);

        var quarantined = Assert.Single(_fp.ListQuarantinedFiles().data);
        Assert.Equal(info.Uuid, quarantined.UUID);
        Assert.Equal(info.FilePath, quarantined.OriginalFileName);
        Assert.Equal(QuarantinedFileState.Valid, quarantined.State);
        Assert.True(File.Exists(quarantined.QuarantinedFileName));

        // Restores into Downloads, after which the file is back at its original path with the same
        // text and the quarantine list is empty.
        _fp.UnquarantineFile(quarantined.UUID, _downloads);

        Assert.Equal(content, File.ReadAllText(info.FilePath));
        Assert.Empty(_fp.ListQuarantinedFiles().data);
        // A second restore of the same UUID must throw NgException carrying FileDoesNotExist.
        var missing = Assert.Throws<NgException>(() => _fp.UnquarantineFile(quarantined.UUID, _downloads));
        Assert.Equal(Result.FileDoesNotExist, missing.Result);
    }
}
