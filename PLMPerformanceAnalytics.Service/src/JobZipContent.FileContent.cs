using System.Text;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Service;

public partial class JobZipContent
{
	/// <summary>
	/// Adds a file unless its name matches one of <see cref="IgnoreFileWildcards"/> or <paramref name="wildcardsToIgnore"/>.
	/// </summary>
	public void AddFile(string sourceFileFullName, string archiveFilePNE, bool replaceExisting = false, ICollection<string>? wildcardsToIgnore = null)
	{
		var fileNE = JF_ToolsFile.ParsePath_NE(sourceFileFullName);
		if (IgnoreFileWildcards.Concat(wildcardsToIgnore ?? []).Any(fileNE.IsLikeWildcard))
		{
			return;
		}

		AddJobZipContentFile(new JobZipContentFile(sourceFileFullName, archiveFilePNE, variableReplacer), replaceExisting);
	}
}

public partial class JobZipContentFile
{
	/// <summary>
	/// Text files are read in their own encoding (BOM, else code page 1252), get the variables replaced and are
	/// returned in that encoding; other files are returned as they are.
	/// </summary>
	private Stream CreateStream()
	{
		var fileStream = File.Open(sourceFileDPNE, FileMode.Open, FileAccess.Read, FileShare.Read);
		if (!variableReplacer.CanReplaceVariables(fileNE))
		{
			return fileStream;
		}

		using (fileStream)
		{
			var encoding = DetectFileEncoding(fileStream, Encoding.GetEncoding(1252));
			using var reader = new StreamReader(fileStream, encoding, detectEncodingFromByteOrderMarks: true);
			var text = variableReplacer.ReplaceVariables(fileNE, reader.ReadToEnd());

			var memoryStream = new MemoryStream();
			memoryStream.Write(encoding.GetPreamble());
			memoryStream.Write(encoding.GetBytes(text));
			memoryStream.Position = 0;
			return memoryStream;
		}
	}
}
