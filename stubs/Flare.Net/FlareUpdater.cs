// Stand-in for the maker's Flare.Net updater library: only the members this repository calls; it reads the update feed and downloads or installs nothing.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Melranex.Common.Validation.FileSigning;

namespace Flare.Net;

public interface IFlareUpdater
{
    Task<UpdateInfo> CheckForUpdateAsync(Version currentVersion, string channel);

    Task<UpdateInfo> DownloadUpdateAsync(CertificateInfo certificate, Version currentVersion, string channel);

    Task<UpdateInfo> InstallUpdateAsync(CertificateInfo certificate, string channel, string installerArguments);
}

/// <summary>
/// Finds the newest update of a channel in the feed, an XML file read from a local path or over
/// HTTP(S):
/// <code>&lt;updates&gt;&lt;update product="CalsaTra" channel="default" version="1.2.3" title="..."/&gt;&lt;/updates&gt;</code>
/// Entries without a product attribute belong to every product. A download is only recorded, and
/// an install only reports the downloaded update.
/// </summary>
public class FlareUpdater : IFlareUpdater
{
    private readonly string _feedUrl;
    private readonly string _productName;
    private readonly HttpClient _httpClient;
    private (string channel, Version version, string title)? _downloaded;

    public FlareUpdater(string feedUrl, string productName, string downloadPath, HttpClient httpClient, bool disableCertificateValidation)
    {
        _feedUrl = feedUrl;
        _productName = productName;
        _httpClient = disableCertificateValidation
            ? new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator })
            : httpClient;
    }

    public async Task<UpdateInfo> CheckForUpdateAsync(Version currentVersion, string channel)
    {
        var newest = (await ReadFeedAsync())
            .Where(u => (u.product ?? _productName) == _productName && string.Equals(u.channel, channel, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(u => u.version)
            .FirstOrDefault();
        if (newest.version is null || newest.version <= currentVersion)
        {
            return new UpdateInfo { Version = currentVersion };
        }

        return new UpdateInfo
        {
            Version = newest.version,
            Title = newest.title,
            UpdateAvailable = true,
            UpdateDownloaded = _downloaded is { } d && d.channel == channel && d.version == newest.version
        };
    }

    public async Task<UpdateInfo> DownloadUpdateAsync(CertificateInfo certificate, Version currentVersion, string channel)
    {
        if (certificate is null)
        {
            throw new ArgumentNullException(nameof(certificate));
        }

        var update = await CheckForUpdateAsync(currentVersion, channel);
        if (update.UpdateAvailable)
        {
            _downloaded = (channel, update.Version, update.Title);
            update.UpdateDownloaded = true;
        }

        return update;
    }

    /// <summary>
    /// Reports the downloaded update of the channel that an installer would be started for.
    /// </summary>
    public Task<UpdateInfo> InstallUpdateAsync(CertificateInfo certificate, string channel, string installerArguments)
    {
        if (_downloaded is not { } d || d.channel != channel)
        {
            throw new FlareException($"No update of channel '{channel}' is downloaded.");
        }

        return Task.FromResult(new UpdateInfo { Version = d.version, Title = d.title, UpdateAvailable = true, UpdateDownloaded = true });
    }

    private async Task<(string product, string channel, Version version, string title)[]> ReadFeedAsync()
    {
        try
        {
            var uri = new Uri(_feedUrl, UriKind.RelativeOrAbsolute);
            var xml = uri.IsAbsoluteUri && !uri.IsFile
                ? await _httpClient.GetStringAsync(uri)
                : await File.ReadAllTextAsync(uri.IsAbsoluteUri ? uri.LocalPath : _feedUrl);
            return XDocument.Parse(xml).Root.Elements("update")
                .Select(u => ((string)u.Attribute("product"), (string)u.Attribute("channel"), Version.Parse((string)u.Attribute("version")), (string)u.Attribute("title")))
                .ToArray();
        }
        catch (Exception e) when (e is IOException or HttpRequestException or UnauthorizedAccessException or TaskCanceledException
                                      or System.Xml.XmlException or FormatException or ArgumentException)
        {
            throw new FlareException($"Could not read the update feed {_feedUrl}.", e);
        }
    }
}

public class UpdateInfo
{
    public Version Version { get; set; }

    public string Title { get; set; }

    public bool UpdateAvailable { get; set; }

    public bool UpdateDownloaded { get; set; }
}

public class FlareException : Exception
{
    public FlareException(string message, Exception innerException = null) : base(message, innerException)
    {
    }
}
