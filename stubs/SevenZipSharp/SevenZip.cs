// Stands in for SevenZipSharp's SevenZipCompressor, SevenZipExtractor and their enums (namespace SevenZip).
// No native 7-Zip library is used: archives are written as ZIP containers by System.IO.Compression (Deflate),
// whatever format and method are set (7-Zip itself opens such files by their signature); they are read, 7z and
// ZIP alike, by the SharpCompress package.
using System.Collections.ObjectModel;
using System.IO.Compression;
using SharpCompress.Archives;
using SharpCompress.Readers;
using IOCompressionLevel = System.IO.Compression.CompressionLevel;

namespace SevenZip;

public enum OutArchiveFormat { SevenZip, Zip, GZip, BZip2, Tar, XZ }

public enum CompressionMethod { Copy, Deflate, Deflate64, BZip2, Lzma, Lzma2, Ppmd, Default }

public enum CompressionLevel { None, Fast, Low, Normal, High, Ultra }

public enum CompressionMode { Create, Append }

public class SevenZipCompressor
{
    public OutArchiveFormat ArchiveFormat { get; set; } = OutArchiveFormat.SevenZip;
    public CompressionMethod CompressionMethod { get; set; } = CompressionMethod.Default;
    public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.Normal;
    public CompressionMode CompressionMode { get; set; } = CompressionMode.Create;

    /// <summary>
    /// Writes each stream (read from its current position) as an entry named by its key; Append adds to an
    /// existing archive, Create replaces it.
    /// </summary>
    public void CompressStreamDictionary(IDictionary<string, Stream> streamDictionary, string archiveName, string password = "")
    {
        if (!string.IsNullOrEmpty(password))
            throw new NotSupportedException("Password protected archives are not supported.");

        var level = CompressionMethod == CompressionMethod.Copy || CompressionLevel == CompressionLevel.None
            ? IOCompressionLevel.NoCompression
            : CompressionLevel <= CompressionLevel.Low ? IOCompressionLevel.Fastest : IOCompressionLevel.Optimal;
        var append = CompressionMode == CompressionMode.Append && File.Exists(archiveName);

        if (!append)
            File.Delete(archiveName);
        using var archive = ZipFile.Open(archiveName, append ? ZipArchiveMode.Update : ZipArchiveMode.Create);
        foreach (var (name, stream) in streamDictionary)
        {
            var entryName = name.Replace('\\', '/');
            if (append)
                archive.GetEntry(entryName)?.Delete();
            using var entryStream = archive.CreateEntry(entryName, level).Open();
            stream.CopyTo(entryStream);
        }
    }
}

public sealed class SevenZipExtractor : IDisposable
{
    private readonly IArchive archive;

    public SevenZipExtractor(Stream archiveStream)
    {
        archive = ArchiveFactory.Open(archiveStream, new ReaderOptions { LeaveStreamOpen = true });
        ArchiveFileNames = archive.Entries.Where(x => !x.IsDirectory).Select(x => ToFileName(x.Key)).ToList().AsReadOnly();
    }

    /// <summary>Entry names with directory separators of this platform.</summary>
    public ReadOnlyCollection<string> ArchiveFileNames { get; }

    public void ExtractFile(string fileName, Stream stream)
    {
        var entry = archive.Entries.FirstOrDefault(x => !x.IsDirectory && ToFileName(x.Key) == ToFileName(fileName))
            ?? throw new ArgumentOutOfRangeException(nameof(fileName), fileName, "The archive has no such file.");
        entry.WriteTo(stream);
    }

    private static string ToFileName(string? key) => (key ?? "").Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);

    public void Dispose() => archive.Dispose();
}
