using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Service;

public partial class GitterVariableReplacer
{
	/// <summary>
	/// True for the script types whose variable syntax FormatVariable knows.
	/// </summary>
	public bool CanFormatVariables(string fileNE) => VariableSupportFileTypeWildcards.Any(fileNE.IsLikeWildcard);

	/// <summary>
	/// True for the text files whose #...# variables are replaced when they are packed into a job.
	/// </summary>
	public bool CanReplaceVariables(string fileNE) => TextFileWildcards.Any(fileNE.IsLikeWildcard);
}
