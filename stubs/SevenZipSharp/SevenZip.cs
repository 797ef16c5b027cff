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

public enum OutArchiveFormat { SevenZip, Zip }

public enum CompressionMethod { Lzma }

public enum CompressionLevel { Normal }

public enum CompressionMode { Create }

public class SevenZipCompressor
{
    public OutArchiveFormat ArchiveFormat { get; set; }
    public CompressionMethod CompressionMethod { get; set; }
    public CompressionLevel CompressionLevel { get; set; }
    public CompressionMode CompressionMode { get; set; }

    /// <summary>
    /// Writes a new archive (replacing an existing one) with each stream, read from its current position, as an
    /// entry named by its key. The callers pass no password.
    /// </summary>
    public void CompressStreamDictionary(IDictionary<string, Stream> streamDictionary, string archiveName, string password)
    {
        File.Delete(archiveName);
        using var archive = ZipFile.Open(archiveName, ZipArchiveMode.Create);
        foreach (var (name, stream) in streamDictionary)
        {
            using var entryStream = archive.CreateEntry(name.Replace('\\', '/'), IOCompressionLevel.Optimal).Open();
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
        archive.Entries.First(x => !x.IsDirectory && ToFileName(x.Key) == ToFileName(fileName)).WriteTo(stream);
    }

    private static string ToFileName(string? key) => (key ?? "").Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);

    public void Dispose() => archive.Dispose();
}
