namespace VALSALOR.Tools;

/// <summary>
/// Database client of a site definition; the string form of the provider maps onto it.
/// </summary>
public enum DBProvider_enum
{
	NotSetUntilNow,
	OracleClient,
	SqlClient,
	FileSys,
	OtherDBProvider
}
