using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Service;

public partial class GitterVariableReplacer
{
	/// <summary>
	/// True for the script types whose variable syntax FormatVariable knows.
	/// </summary>
	public bool CanFormatVariables(string fileNE) => VariableSupportFileTypeWildcards.Any(fileNE.IsLikeWildcard);
}
