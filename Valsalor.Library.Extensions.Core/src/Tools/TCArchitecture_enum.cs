namespace VALSALOR.Tools;

/// <summary>
/// Architecture of the PLM system a site definition points at.
/// </summary>
public enum TCArchitecture_enum
{
	NotSet,
	TCUA
}
