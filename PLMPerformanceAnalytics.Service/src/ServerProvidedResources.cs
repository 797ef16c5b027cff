using SevenZip;
using Valsalor.InfoSys;
using Valsalor.Library.Extensions.Core;
using Valsalor.Library.Tools;

namespace PLMPerformanceAnalytics.Service;

public class ServerProvidedResources : IServerProvidedResources
{
    private readonly ILogger<ServerProvidedResources> logger;
    private readonly IInfoSys _infoSys;

    public ServerProvidedResources(ILogger<ServerProvidedResources> logger, IInfoSys infoSys)
    {
        this.logger = logger;
        _infoSys = infoSys;
    }


    /// <summary>
    /// Gets the server provided resources archive file, creating it if it does not exist, or if it is outdated.
    /// </summary>
    public async Task<(bool ArchiveExists, FileInfo? FileInfo, DateTime VersionTimestamp)> Get(string messagePrefix)
    {
        logger.LogTrace("TID={ManagedThreadId}, Enter ServerProvidedResources.Get()", Thread.CurrentThread.ManagedThreadId);

        using (await AsyncLock.Single())
        {
            logger.LogTrace("TID={ManagedThreadId}, Calling ServerProvidedResources.GetImpl()", Thread.CurrentThread.ManagedThreadId);

            var result = await GetImpl(messagePrefix);

            logger.LogTrace("TID={ManagedThreadId}, Exit ServerProvidedResources.Get()", Thread.CurrentThread.ManagedThreadId);

            return result;
        }
    }



    private async Task<(bool ArchiveExists, FileInfo? FileInfo, DateTime VersionTimestamp)> GetImpl(string messagePrefix)
    {
        try
        {
            var commonResourcesFolderPath =
                ApplicationPaths.Current.CommonServerProvidedResources_DP.TrimEnd(Path.DirectorySeparatorChar,
                    Path.AltDirectorySeparatorChar);
            var commonResourcesArchivePath = ApplicationPaths.Current.CommonServerProvidedResources_Deploy_DPNE;
            var commonResourcesArchiveFileInfo = new FileInfo(commonResourcesArchivePath);

            var customResourcesFolderPath =
                ApplicationPaths.Current.CustomServerProvidedResources_DP.TrimEnd(Path.DirectorySeparatorChar,
                    Path.AltDirectorySeparatorChar);
            var customResourcesArchivePath = ApplicationPaths.Current.CustomServerProvidedResources_Deploy_DPNE;
            var customResourcesArchiveFileInfo = new FileInfo(customResourcesArchivePath);


            var folder_common_exists = Directory.Exists(commonResourcesFolderPath);
            var folder_custom_exists = Directory.Exists(customResourcesFolderPath);

            if (!folder_common_exists && !folder_custom_exists)
            {
                return (false, null, DateTime.MinValue);
            }


            if (folder_common_exists && !commonResourcesArchiveFileInfo.Exists)
            {
                await CreateArchive(commonResourcesFolderPath, commonResourcesArchivePath);

                commonResourcesArchiveFileInfo.Refresh();
            }


            if (customResourcesArchiveFileInfo.Exists &&
                customResourcesArchiveFileInfo.LastWriteTimeUtc < commonResourcesArchiveFileInfo.LastWriteTimeUtc)
            {
                // The common resources archive gets updated when a new release has been deployed. The custom
                // resources archive may exist, yet might contain outdated content. When this is the case, then
                // we just remove the custom resources archive, so that it can be recreated further below.
                customResourcesArchiveFileInfo.Delete();

                customResourcesArchiveFileInfo.Refresh();
            }




            if (customResourcesArchiveFileInfo.Exists)
            {
                logger.LogInformation("{messagePrefix}Existing server provided resources archive is up to date.",
                    messagePrefix);


                return (true, customResourcesArchiveFileInfo, GetVersionTimestamp(customResourcesArchiveFileInfo));
            }


            // The custom resources archive does not yet exist, so go create it.
            logger.LogInformation("{messagePrefix}Creating new server provided resources archive... ", messagePrefix);


            await CreateArchive(customResourcesFolderPath, customResourcesArchivePath, commonResourcesFolderPath);

            _infoSys.Ex.Print(messagePrefix + "OK.", false);


            return (true, customResourcesArchiveFileInfo, GetVersionTimestamp(customResourcesArchiveFileInfo));
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "{messagePrefix}Failed to create the server provided resources archive.", messagePrefix);

            return (false, null, DateTime.MinValue);
        }
    }


    /// <summary>
    /// See also <see cref="GetVersionTimestamp(Nullable{DateTime})"/>.
    /// </summary>
    private DateTime GetVersionTimestamp(FileInfo? fileInfo)
    {
        fileInfo?.Refresh();

        return GetVersionTimestamp(fileInfo?.LastWriteTimeUtc);
    }

    /// <summary>
    /// See also <see cref="GetVersionTimestamp(FileInfo?)"/>.
    /// </summary>
    public DateTime GetVersionTimestamp(DateTime? dateTime)
    {
        var timestamp = dateTime ?? DateTime.MinValue;

        return timestamp.Date.Add(new TimeSpan(timestamp.Hour, timestamp.Minute, timestamp.Second));
    }

    private async Task CreateArchive(string resourcesFolderPath, string archivePath,
        string? commonResourcesFolderPath = null)
    {
        if (File.Exists(archivePath))
        {
            File.Delete(archivePath);
        }


        // We compress the individual files one by one. We do this to avoid that the 7z.exe process gets a permission denied error due to
        // the file being opened by somebody else. The SevenZip.SevenZipCompressor opens all files when attempting to compress a folder.
        await Task.Run(() =>
        {
            #region 7z compressor initialization

            var compressor = SevenZipFacade.GetCompressor();


            compressor.ArchiveFormat = OutArchiveFormat.Zip;
            compressor.CompressionMethod = CompressionMethod.Lzma;
            compressor.CompressionLevel = CompressionLevel.Normal;
            compressor.CompressionMode = CompressionMode.Create;

            #endregion


            Dictionary<string, Stream>? commonStreams = default;
            Dictionary<string, Stream>? customStreams = default;

            try
            {
                // Get all files that we want to include in the archive
                commonStreams = GetStreams(commonResourcesFolderPath);
                customStreams = GetStreams(resourcesFolderPath);


                foreach (var (relativePath, stream) in commonStreams.ToList())
                {
                    if (!customStreams.TryAdd(relativePath, stream))
                    {
                        // This normally shouldn't be the case as the mechanism exists solely for the common
                        // resource files, but if this is not the case, then we just dispose the stream,
                        // because customSrteams contains a stream for this particular file already.
                        stream.Dispose();
                    }

                    // regardless of whether the file in question was added to the custom resources collection, or whether it was already present there,
                    // we remove the common stream from the collection, because the same applies regardless.
                    commonStreams.Remove(relativePath);
                }

                compressor.CompressStreamDictionary(customStreams, archivePath, "");
            }
            finally
            {
                List<Stream> streamsInUse = new();

                if (commonStreams is not null)
                {
                    streamsInUse.AddRange(commonStreams.Values);
                }

                if (customStreams is not null)
                {
                    streamsInUse.AddRange(customStreams.Values);
                }

                foreach (var stream in streamsInUse)
                {
                    stream.Dispose();
                }
            }
        });
    }

    private Dictionary<string, Stream> GetStreams(string? startPath)
    {
        Dictionary<string, Stream> result = new(StringComparer.OrdinalIgnoreCase);

        if (string.IsNullOrEmpty(startPath) || !Directory.Exists(startPath))
        {
            return result;
        }


        var allFilePaths = Directory.GetFiles(startPath, "*", SearchOption.AllDirectories);

        foreach (var filePath in allFilePaths)
        {
            var relativePath = JobZipContent.GetRelativePath(filePath, startPath);

            var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

            result.Add(relativePath, stream);
        }


        return result;
    }
}
