/*
 * Expands #...# placeholders in job script text with job names, current date-time stamps,
 * application root paths, site definition fields and a combined block of script parameters.
 * ReplaceVariables copies the input into a StringBuilder and runs each replacement group in turn.
 * Most groups first test the original text for a prefix and skip their work when it is absent.
 * Values come from the host info, job client, metric series and per-job values passed to the
 * constructor.
 */
using System;
using System.Linq;
using System.Text;
using VALSALOR.PlmJobManager.JobServer.ClientCommunication;
using VALSALOR.Tools;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Configuration;

namespace PLMPerformanceAnalytics.Service;

/// <summary>
/// Per-job inputs for the replacer: names for the job placeholders, extra text file wildcards, and
/// whether root paths resolve locally or via UNC.
/// </summary>
public class GitterVariableReplacerValues
{
    public string? JobName { get; init; }
    public string? JobNameUnique { get; init; }
    public string? JobIdentification { get; init; }
    public string[]? AdditionalTextFileWildcards{ get; init; }
    public bool IsLocalJobClientConnection { get; init; }
}

public partial class GitterVariableReplacer
{
	private HostInfo_cls hostInfo;
	private JobClient jobClient;
	private MetricSerie metricSerie;
	private GitterVariableReplacerValues values;
	private string[] textFileWildcards;

	public GitterVariableReplacer(IContext context, HostInfo_cls hostInfo, JobClient jobClient, MetricSerie metricSerie, GitterVariableReplacerValues values)
	{
		this.hostInfo = hostInfo;
		this.jobClient = jobClient;
		this.metricSerie = metricSerie;
		this.values = values;
	}

	public GitterVariableReplacerValues Configuration => values;

	public static string[] DefaultTextFileWildcards = new[] { "*.txt", "*.cmd", "*.bat", "*.ps1", "*.pl" };
	private static readonly string[] VariableSupportFileTypeWildcards = new[] { "*.cmd","*.bat","*.ps1","*.sql","*.ksh","*.sh" };

	public string[] TextFileWildcards
	{
		get
		{
			// Built once on first read and cached; with additional { "*.log" } the result is the
			// five defaults followed by "*.log".
			return textFileWildcards ??= DefaultTextFileWildcards.Concat(values.AdditionalTextFileWildcards ?? Array.Empty<string>()).ToArray();
		}
	}

	public string ReplaceVariables(string fileNE, string inputText)
	{
		ReplaceVariables(fileNE, inputText, out var sb);
		return sb.ToString();
	}

	public void ReplaceVariables(string fileNE, string inputText, out StringBuilder outputStringBuilder)
	{
		var sb = new StringBuilder(inputText);

		// The three job tokens are always replaced; a null value removes the token from the text.
		sb.Replace("#JobRule.JobName#", values.JobName);
		sb.Replace("#JobName#", values.JobNameUnique);
		sb.Replace("#JobIdentification#", values.JobIdentification);

		// Each group's gate checks the original inputText, so whether a group runs depends only on
		// the caller's text, while its replacements act on the builder, including values inserted
		// by earlier steps.
		ReplaceDateTimeVariables(inputText, sb);
		ReplacePathVariables(inputText, sb);
		ReplaceTcSiteInfoVariables(inputText, sb, metricSerie.SiteDefinition);
		ReplaceJobScriptParametersExtended(fileNE, inputText, sb);

		outputStringBuilder = sb;
	}

	private void ReplaceDateTimeVariables(string inputText, StringBuilder sb)
	{
		// The gate ignores case but each Replace does not, so "#datenow#" passes the gate yet
		// stays unchanged.
		if (!inputText.Contains("#Date", StringComparison.OrdinalIgnoreCase)) return;

		// verschiedene Formate
		sb.Replace("#DateNow#", JF_ToolsFile.DateTimeFormat(DateTime.Now, JF_ToolsFile.DateTimeFormat2_enum.EE_DateTimeFormat_DDMMYYYY, true));
		sb.Replace("#DateTimeNow#", JF_ToolsFile.DateTimeFormat(DateTime.Now, JF_ToolsFile.DateTimeFormat2_enum.EE_DateTimeFormat_YYYYMMDDHMS, true));
		sb.Replace("#DateTimeNow_DDMMYYYYHMS#", JF_ToolsFile.DateTimeFormat(DateTime.Now, JF_ToolsFile.DateTimeFormat2_enum.EE_DateTimeFormat_DDMMYYYYHMS, true));
		sb.Replace("#DateTimeNow_ForFileExtend#", JF_ToolsFile.DateTimeForFileExtend(DateTime.Now, JF_ToolsFile.DateTimeFormat_enum.F_YYYYMMDDHHmmss2));
		sb.Replace("#DateTimeNow_yyyy-MM-dd-HH-mm#", DateTime.Now.ToString("yyyy-MM-dd-HH-mm"));
		sb.Replace("#DateTimeNow_yyyyMMdd-HHmmss#", DateTime.Now.ToString("yyyyMMdd-HHmmss"));
		sb.Replace("#DateTimeNow_yyyyMMdd#", DateTime.Now.ToString("yyyyMMdd"));
		sb.Replace("#DateTimeNow_ForSqlServer#", JF_ToolsSql.DateTimeForSqlServer(DateTime.Now));
    }

    private void ReplacePathVariables(string inputText, StringBuilder sb)
	{
		// The plain token follows the connection type, giving the local path for a local job
		// client and the UNC path otherwise; the two suffixed tokens fix one form.
		sb.Replace("#PLMPerf_Root_DP#", values.IsLocalJobClientConnection
            ? ApplicationPaths.Current.PLMPerf_Root_DP
			: ApplicationPaths.Current.PLMPerf_Root_DP_UNC);
        sb.Replace("#PLMPerf_Root_DP_Local#", ApplicationPaths.Current.PLMPerf_Root_DP);
		sb.Replace("#PLMPerf_Root_DP_UNC#", ApplicationPaths.Current.PLMPerf_Root_DP_UNC);
	}

	private void ReplaceTcSiteInfoVariables(string inputText, StringBuilder sb, SiteDefinition siteDefinition)
    {
        // Without a site definition, all #Tc tokens stay in the text.
        if (siteDefinition == null) return;

        if (!inputText.Contains("#Tc", StringComparison.OrdinalIgnoreCase)) return;

		// Oracle and SQL Server map to their ADO.NET provider names; any other provider falls back
		// to its enum name.
		var dbProvider = siteDefinition.DbProvider switch
        {
            DBProvider_enum.OracleClient => "System.Data.OracleClient",
            DBProvider_enum.SqlClient => "System.Data.SqlClient",
            _ => siteDefinition.DbProvider.ToString(),
        };

        sb.Replace("#TcSiteId#", siteDefinition.SiteId);
        sb.Replace("#TcUser#", siteDefinition.DbUserName);

		sb.Replace("#TcSite.Id#", siteDefinition.Id.ToString());
        sb.Replace("#TcSite.TCArchitecture#", siteDefinition.TCArchitecture.ToString());
        sb.Replace("#TcSite.DBNetworkAlias#", siteDefinition.OracleTnsAlias);
        sb.Replace("#TcSite.DBProvider#", dbProvider);
        sb.Replace("#TcSite.OracleBin#", siteDefinition.OracleBinDir);
        sb.Replace("#TcSite.OracleHome#", siteDefinition.OracleHomeDir);
        sb.Replace("#TcSite.Tns_Admin#", siteDefinition.OracleTnsNamesOraPath);
        sb.Replace("#TcSite.UserName#", siteDefinition.DbUserName);
        sb.Replace("#TcSite.UserPW#", siteDefinition.DbPasswordEncrypted);
        sb.Replace("#TcSite.SiteAktive_bol#", siteDefinition.IsEnabled.ToString());
    }

    private void ReplaceJobScriptParametersExtended(string fileNE, string inputText, StringBuilder sb)
    {
		if (!inputText.Contains("#JobScriptParametersExtended#", StringComparison.OrdinalIgnoreCase)) return;

        // Parameter blocks join in a fixed order (measurement series, measurement definition,
        // site, then job client), one per line, with empty or missing ones skipped.
        var sbScriptPar = new StringBuilder();

        AppendWithNewLine(sbScriptPar, metricSerie.MeasurementScriptParameters);
		AppendWithNewLine(sbScriptPar, metricSerie.MeasurementDefinition?.ScriptParameters);
		AppendWithNewLine(sbScriptPar, metricSerie.SiteDefinition?.ScriptParameters);
		AppendWithNewLine(sbScriptPar, jobClient.ScriptParameters);

		if (CanFormatVariables(fileNE))
		{
			// IsDiag sets both flags; JmWantsDiag sets only debug and IsTest only test.
			var isDebugMode = hostInfo.JobClientMode == HostInfo_cls.ClientMode.JmWantsDiag || hostInfo.JobClientMode == HostInfo_cls.ClientMode.IsDiag;
			var isTestMode = hostInfo.JobClientMode == HostInfo_cls.ClientMode.IsTest || hostInfo.JobClientMode == HostInfo_cls.ClientMode.IsDiag;
            // For "run.cmd" in debug mode this appends "set JobMgr_Debug=ON"; the IsDebugMode and
            // IsTestMode lines carry an empty value when off.
            AppendWithNewLine(sbScriptPar, FormatVariable(fileNE,"JobMgr_Debug", isDebugMode ? "ON" : "OFF"));
			AppendWithNewLine(sbScriptPar, FormatVariable(fileNE,"JobMgr_IsDebugMode", isDebugMode ? "YES" : ""));
			AppendWithNewLine(sbScriptPar, FormatVariable(fileNE,"JobMgr_Test", isTestMode ? "ON" : "OFF"));
			AppendWithNewLine(sbScriptPar, FormatVariable(fileNE,"JobMgr_IsTestMode", isTestMode ? "YES" : ""));
        }

		var jobScriptParametersExtended = sbScriptPar.ToString();

		sb.Replace("#JobScriptParametersExtended#", jobScriptParametersExtended);
	}

    private string FormatVariable(string fileNE, string name, string value)
	{
		// Syntax follows the extension; PowerShell escapes double quotes with a backtick and SQL
		// doubles single quotes, so O'Neil becomes N'O''Neil'.
		if (fileNE.IsLikeWildcard("*.cmd") || fileNE.IsLikeWildcard("*.bat"))
			return $"set {name}={value}";

		if (fileNE.IsLikeWildcard("*.ps1"))
		{
			value = value.Replace("\"", "`\"");
			return $"${{{name}}} = \"{value}\" ";
		}

		if (fileNE.IsLikeWildcard("*.sql"))
		{
			value = value.Replace("'", "''");
			return $"DECLARE @{name} NVARCHAR(MAX) = N'{value}'";
		}

		if (fileNE.IsLikeWildcard("*.ksh") || fileNE.IsLikeWildcard("*.sh"))
			return $"export {name}={value}";

		// Any other extension yields an empty string, which AppendWithNewLine then skips.
		return "";
    }

	internal static void AppendWithNewLine(StringBuilder sb, string? toAppend)
	{
		// Empty pieces are skipped and separators go only between pieces: "a", null, "b" gives
		// "a", newline, "b" with no trailing newline.
		if (string.IsNullOrEmpty(toAppend)) return;

		if (sb.Length > 0) sb.AppendLine();
		sb.Append(toAppend);
	}
}
