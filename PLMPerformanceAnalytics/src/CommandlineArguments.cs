/*
 * Declares the switches and values the application accepts. Class-level certification attributes
 * define the combinations the parser rejects: ApplicationService excludes SqlServer, ProfileName
 * and the SQL login values; SqlServer needs Database; SqlUser needs the password; and
 * ConfigureApplicationService excludes ManageDatabase. ApplicationConfigurationSource reads these
 * properties after parsing to choose where the configuration comes from. PostProcess skips the
 * base checks when a help file is to be written.
 */
using System;

using CommandLineParser.Arguments;
using CommandLineParser.Validation;

using PLMPerformanceAnalytics.Model;


namespace PLMPerformanceAnalytics;

/// <summary>
/// Commandline Parameters
/// <para>These paramters can be specified on the command line.</para>
/// <para>Usage: PLMPerformanceAnalytics.exe [parameters]</para>
/// <para>Parameters:</para>
/// </summary>
[ArgumentGroupCertification("a,s", EArgumentGroupCondition.OneOreNoneUsed,
    Description = "Only one of ApplicationService[-a] and SqlServer[-s] is allowed")]
[ArgumentGroupCertification("a,p", EArgumentGroupCondition.OneOreNoneUsed,
    Description = "Only one of ApplicationService[-a] and ProfileName[-p] is allowed")]
[ArgumentRequiresOtherArgumentsCertification("s", "d",
    Description = "Database[-d] is required if SqlServer[-s] is specified")]
[ArgumentRequiresOtherArgumentsCertification("u", "e",
    Description = "SqlPassword[-e] is required if SqlUser[-u] is specified")]
[DistinctGroupsCertification("a", "s,d,u,e",
    Description = "SQL-Database [-s, -d, u, -e] arguments are not allowed in ApplicationService[-a] mode")]
[ArgumentGroupCertification("c,m", EArgumentGroupCondition.OneOreNoneUsed,
    Description = "ConfigureApplicationService[-c] and ManageDatabase[-m] cannot be used together")]
public class CommandlineArguments : CommandlineArgumentsBase<CommandlineArguments>
{
    #region Constants of CommandlineArguments

    public const string ApplicationServiceRegexPattern = @"^(?<host>[^\s:]+)(:(?<port>\d+))?$";

    #endregion Constants of CommandlineArguments



    #region Access to non-static members

    /// <summary>
    /// Setting Obsolete with error true makes any code that reads or writes this property fail to
    /// compile. The description tells users that the local service is now tried by default.
    /// </summary>
    [Obsolete("DO NOT USE", true)]
    [SwitchArgument('l', "LocalApplicationService", false, Aliases = ["LocalService", "local", "ls"], Optional = true,
        Description =
            "OBSOLETE! The default behavior is to use the local application service if available.")]
    public bool LocalApplicationService { get; set; }


    /// <summary>
    /// A value here selects remote mode, which ApplicationConfigurationSource checks before every
    /// other source. The default port applies when none is given.
    /// </summary>
    [RegexValueArgument('a', "ApplicationService", ApplicationServiceRegexPattern, Optional = true,
        Description = "host[:port] or ip[:port] Connect to a remote application service using TcpIp and use the configuration provided from the service.")]
    public string? ApplicationService { get; set; }


    /// <summary>
    /// SwitchArgument Property ShowApplicationServiceConsole.
    /// </summary>
    [SwitchArgument("ShowApplicationServiceConsole", false, Aliases = ["ShowServiceConsole", "ServiceConsole"],
        Optional = true, Description = "Connect to the specified application service and show the service console.")]
    public bool ShowApplicationServiceConsole { get; set; }


    /// <summary>
    /// Only used together with Database. In that case the configuration is built directly from
    /// these values, with no service involved.
    /// </summary>
    [ValueArgument(typeof(string), 's', "SqlServer", Aliases = ["sql"], Optional = true,
        Description =
            "No application service. Use this SQL-Server. Requires: --Database, Optional: --SqlUser and --SqlPassword")]
    public string? SqlServer { get; set; }

    [ValueArgument(typeof(string), 'd', "Database", Aliases = ["db"], Optional = true,
        Description = "Use this database. Requires: --SqlServer")]
    public string? Database { get; set; }


    [ValueArgument(typeof(string), 'u', "SqlUser", Aliases = ["user"], Optional = true,
        Description = "Use SQL-Authentication with this login name.")]
    public string? SqlUser { get; set; }


    /// <summary>
    /// Passed unchanged as ClientDbPassword, or as an empty string when absent.
    /// </summary>
    [ValueArgument(typeof(string), 'e', "EncryptedSqlPassword", Aliases = ["pass", "SqlPassword"], Optional = true,
        Description = "Use SQL-Authentication with this password. Requires: --SqlUser")]
    public string? EncryptedSqlPassword { get; set; }


    /// <summary>
    /// Like Setup, this switch also allows creating a missing profile directory and configuration
    /// file once the user confirms.
    /// </summary>
    [SwitchArgument('c', "ConfigureApplicationService", false, Aliases = ["ConfigureService", "config", "cfg"],
        Description = "Direct configuration of the connected application service.")]
    public bool ConfigureApplicationService { get; set; }


    [SwitchArgument('m', "ManageDatabase", false, Aliases = ["ManageDB", "mdb"],
        Description = "Creating, update and maintenance of the SQL-Database.")]
    public bool ManageDatabase { get; set; }


    [SwitchArgument("Setup", false,
        Description = "Shows a dialog to setup service and database.")]
    public bool Setup { get; set; }


    /// <summary>
    /// Whatever value is parsed here, ApplicationConfigurationSource sets this property to true
    /// before building a configuration.
    /// </summary>
    [SwitchArgument("AdminMode", false, Aliases = ["admin", "adm"],
        Description = "Enables administration. (this flag is currently not used anywhere)")]
    public bool AdminMode { get; set; }


    #endregion Access to non-static members

    #region Overrides

    /// <summary>
    /// When a help file is requested, the base validation is skipped. Argument combinations that
    /// would otherwise be rejected therefore still reach the help-file exception thrown in
    /// ApplicationConfigurationSource.
    /// </summary>
    protected override void PostProcess(CommandLineParser.CommandLineParser parser)
    {
        // if write help file was requested: skip check
        if (WriteHelpFile is not null)
        {
            return;
        }

        base.PostProcess(parser, false);
    }

    #endregion Overrides of CommandlineArgumentsBase<CommandlineArguments>
}
