using SevenZip;

namespace Valsalor.Library.Tools;

/// <summary>
/// The one place that creates the archive compressor and extractor.
/// </summary>
public static class SevenZipFacade
{
    public static SevenZipCompressor GetCompressor() => new();

    public static SevenZipExtractor GetExtractor(Stream archiveStream) => new(archiveStream);
}
