/*
 * Collects files and streams under case-insensitive archive paths, one JobZipContentFile per path,
 * and hands them out as a dictionary from path to stream. A JobZipContentFile either wraps a
 * stream passed to it or creates its stream on the first GetStream, and it rewinds seekable
 * streams before each hand-out. The container owns its entries: replacing an entry disposes the
 * old one, and Dispose disposes all entries, including streams already returned by
 * ToStreamsDictionary.
 */
using System.Text;
using System.Text.RegularExpressions;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Service;

public partial class JobZipContent : IDisposable
{
	private readonly GitterVariableReplacer variableReplacer;
	/// <summary>
	/// Keys ignore case, so "Data/a.txt" and "data/A.TXT" are one entry; the lock guards every add,
	/// replace and read.
	/// </summary>
	private readonly Dictionary<string, JobZipContentFile> contentFiles = new(StringComparer.OrdinalIgnoreCase);
	private readonly object contentFilesLock = new();


	public JobZipContent(GitterVariableReplacer variableReplacer)
	{
		this.variableReplacer = variableReplacer;
	}

	/// <summary>
	/// Ignore patterns: AddFile leaves out files matching these as well as wildcardsToIgnore.
	/// </summary>
	public static string[] IgnoreFileWildcards = ["*.bak", "*.tmp", "zzTracActionInfo_log.txt"];

	/// <summary>
	/// The streams are shared, not copied, and each call rewinds the seekable ones, so callers
	/// holding the same stream see each other's position.
	/// </summary>
	public Dictionary<string, Stream> ToStreamsDictionary()
	{
		lock (contentFilesLock)
		{
			return contentFiles.Select(x => x.Value)
				.ToDictionary(x => x.ArchiveFilePNE, x => x.GetStream());
		}
	}

	public void AddStream(Stream sourceStream, string archiveFilePNE, bool replaceExisting = false)
	{
		var contentFile = new JobZipContentFile(sourceStream, archiveFilePNE);
		AddJobZipContentFile(contentFile, replaceExisting);
	}

	public void AddFolder(string sourceFolder, bool replaceExisting = false, ICollection<string>? wildcardsToIgnore = null, bool recursive = true)
	{
		var searchOption = recursive
			? SearchOption.AllDirectories
			: SearchOption.TopDirectoryOnly;
		var sourceFilesFullname = Directory.EnumerateFiles(sourceFolder, "*", searchOption);
		foreach (var sourceFileFullname in sourceFilesFullname)
		{
			// Each file's archive path is its path below sourceFolder, keeping subfolders when
			// recursive.
			var archiveFilePNE = GetRelativePath(sourceFileFullname, sourceFolder);
			AddFile(sourceFileFullname, archiveFilePNE, replaceExisting, wildcardsToIgnore);
		}
	}

	private void AddJobZipContentFile(JobZipContentFile contentFile, bool replaceExisting)
	{
		lock (contentFilesLock)
		{
			var archiveFilePNE = contentFile.ArchiveFilePNE;
			// A duplicate path without replaceExisting keeps the existing entry and drops the new
			// one.
			if (contentFiles.TryGetValue(archiveFilePNE, out var existing))
			{
				if (!replaceExisting)
				{
					return;
				}
				contentFiles.Remove(archiveFilePNE);
				existing.Dispose();
			}
			contentFiles.Add(archiveFilePNE, contentFile);
		}
	}

	public static string GetRelativePath(string fullPath, string startPath)
	{
		// Skips exactly startPath.Length characters, then any run of slashes or backslashes, and
		// captures the rest; "C:\jobs\a\b.txt" with "C:\jobs" (7 characters) gives "a\b.txt". It
		// fails only when fullPath is no longer than startPath, and Singleline lets the capture
		// span line breaks.
		var rxExpression = $"^.{{{startPath.Length}}}[\\\\/]*(?<pne>.+)";
		var match = Regex.Match(fullPath, rxExpression, RegexOptions.Singleline | RegexOptions.ExplicitCapture);
		if (!match.Success)
		{
			throw new ArgumentException($"Cannot create {nameof(JobZipContentFile)}: {nameof(fullPath)} [{fullPath}] must begin with {nameof(startPath)} [{startPath}]");
		}
		return match.Groups["pne"].Value;
	}

	public void Dispose()
	{
		// Disposes each entry, including streams passed to AddStream and streams already handed
		// out.
		foreach (var (_, contentFile) in contentFiles)
		{
			contentFile.Dispose();
		}
	}
}

public partial class JobZipContentFile : IDisposable
{
	private readonly GitterVariableReplacer variableReplacer;
	/// <summary>
	/// Stays empty for entries built from a stream.
	/// </summary>
	private readonly string sourceFileDPNE = "";
	private readonly string fileNE;
	private Stream? stream;

	public JobZipContentFile(string sourceFileDPNE, string archiveFilePNE, GitterVariableReplacer variableReplacer)
	{
		fileNE = JF_ToolsFile.ParsePath_NE(sourceFileDPNE);
		this.sourceFileDPNE = sourceFileDPNE;
		this.variableReplacer = variableReplacer;
		ArchiveFilePNE = archiveFilePNE;
	}

	/// <summary>
	/// The entry takes the given stream as its own and disposes it in Dispose; variableReplacer
	/// stays unset in this form.
	/// </summary>
	public JobZipContentFile(Stream sourceStream, string archiveFilePNE)
	{
		fileNE = JF_ToolsFile.ParsePath_NE(archiveFilePNE);
		ArchiveFilePNE = archiveFilePNE;
		stream = sourceStream;
	}

	public string ArchiveFilePNE { get; }

	public Stream GetStream()
	{
		// Entries built from a source file create their stream on the first call, and later calls
		// return that same instance.
		if (stream == null)
		{
			stream = CreateStream();
		}

		if (stream.CanSeek)
		{
			stream.Seek(0, SeekOrigin.Begin);
		}
		return stream;
	}

	/// <summary>
	/// Checks byte order mark (BOM) to determine UTF file encoding.
	/// </summary>
	/// <remarks>
	/// https://www.unicode.org/faq/utf_bom.html
	/// https://en.wikipedia.org/wiki/Byte_order_mark
	/// </remarks>
	private Encoding DetectFileEncoding(FileStream fileStream, Encoding defaultEncoding)
	{
		// Reads up to four bytes from the start and then restores the caller's position. UTF-32 LE
		// is tested before UTF-16 LE because its mark FF FE 00 00 also begins with FF FE. A file
		// too short for a mark can match only the shorter marks.
		var currentPosition = fileStream.Position;
		fileStream.Seek(0, SeekOrigin.Begin);
		Span<byte> bom = stackalloc byte[4];
		int bytesRead = fileStream.Read(bom);
		fileStream.Seek(currentPosition, SeekOrigin.Begin);

		if (bytesRead >= 4 && bom[0] == 0xFF && bom[1] == 0xFE && bom[2] == 0x00 && bom[3] == 0x00)
		{
			// UTF-32, little-endian
			return Encoding.UTF32;
		}
		if (bytesRead >= 4 && bom[0] == 0x00 && bom[1] == 0x00 && bom[2] == 0xFE && bom[3] == 0xFF)
		{
			// UTF-32, big-endian
			return new UTF32Encoding(bigEndian: true, byteOrderMark: true);
		}
		if (bytesRead >= 3 && bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF)
		{
			// UTF-8
			return Encoding.UTF8;
		}
		if (bytesRead >= 2 && bom[0] == 0xFF && bom[1] == 0xFE)
		{
			// UTF-16, little-endian
			return Encoding.Unicode;
		}
		if (bytesRead >= 2 && bom[0] == 0xFE && bom[1] == 0xFF)
		{
			// UTF-16, big-endian
			return Encoding.BigEndianUnicode;
		}

		return defaultEncoding;
	}

	public void Dispose()
	{
		stream?.Dispose();
	}
}
