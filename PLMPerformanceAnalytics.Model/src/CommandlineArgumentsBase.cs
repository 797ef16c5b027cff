using System.Text;
using CommandLineParser.Arguments;
using CommandLineParser.Exceptions;
using Valsalor.Library.Infrastructure.Commandline;

namespace PLMPerformanceAnalytics.Model
{
	/// <summary>
	/// The command line arguments the client and the service share: the PLMPerf root directory (argument or
	/// environment variable), the profile name and the help file request. Derived classes add their own
	/// arguments and certification attributes.
	/// </summary>
	public abstract class CommandlineArgumentsBase<T> where T : CommandlineArgumentsBase<T>, new()
	{
		public const string PlmPerfRootDirEnvironmentVariable = "PLMPerf_Root_DP";

		/// <summary>
		/// Taken from the environment variable %PLMPerf_Root_DP% when the argument is not given.
		/// </summary>
		[ValueArgument(typeof(DirectoryInfo), "PLMPerf_Root_DP", Aliases = ["PlmPerfRootDir", "root"], Optional = true,
			Description = "Root directory of PLMPerf. Default: the environment variable %PLMPerf_Root_DP%.")]
		public DirectoryInfo? PlmPerfRootDir { get; set; }

		[ValueArgument(typeof(string), 'p', "ProfileName", Aliases = ["profile"], Optional = true,
			Description = "Name of the custom profile (a folder below <PLMPerf_Root_DP>/02-Profiles).")]
		public string? ProfileName { get; set; }

		[ValueArgument(typeof(FileInfo), "WriteHelpFile", Aliases = ["HelpFile"], Optional = true,
			Description = "Writes this help text to the given file and exits.")]
		public FileInfo? WriteHelpFile { get; set; }

		public bool PlmPerfRootDirExists()
		{
			PlmPerfRootDir?.Refresh();
			return PlmPerfRootDir?.Exists == true;
		}

		/// <summary>
		/// Parse errors are returned in <paramref name="errors"/> and also passed to
		/// <see cref="CommandlineParser.ShowMessageDelegate"/> when one is set.
		/// </summary>
		public static bool TryParse(string[] args, out T arguments, out string errors)
		{
			arguments = new T();
			var parser = new CommandLineParser.CommandLineParser();
			parser.ExtractArgumentAttributes(arguments);
			try
			{
				parser.ParseCommandLine(args);

				var rootFromEnvironment = Environment.GetEnvironmentVariable(PlmPerfRootDirEnvironmentVariable);
				if (arguments.PlmPerfRootDir == null && !string.IsNullOrEmpty(rootFromEnvironment))
				{
					arguments.PlmPerfRootDir = new DirectoryInfo(rootFromEnvironment);
				}

				arguments.PostProcess(parser);
				errors = "";
				return true;
			}
			catch (CommandLineException ex)
			{
				errors = ex.Message;
				CommandlineParser.ShowMessageDelegate?.Invoke(errors + Environment.NewLine + Environment.NewLine + GetHelpText(), "Invalid command line arguments", true);
				return false;
			}
		}

		public static string GetHelpText()
		{
			var parser = new CommandLineParser.CommandLineParser
			{
				ShowUsageHeader = $"Usage: {AppDomain.CurrentDomain.FriendlyName} [arguments]"
			};
			parser.ExtractArgumentAttributes(new T());
			return parser.GetUsage();
		}

		public static void WriteHelpToFile(string path)
		{
			File.WriteAllText(path, GetHelpText(), Encoding.UTF8);
		}

		/// <summary>
		/// Runs after parsing. A help file request skips the checks, so it works with any other arguments.
		/// </summary>
		protected virtual void PostProcess(CommandLineParser.CommandLineParser parser)
		{
			if (WriteHelpFile is not null)
			{
				return;
			}

			PostProcess(parser, true);
		}

		/// <summary>
		/// Checks the argument combinations (the certification attributes of the derived class) and, when
		/// <paramref name="profileNameRequired"/> is set, that a profile name was given.
		/// </summary>
		protected void PostProcess(CommandLineParser.CommandLineParser parser, bool profileNameRequired)
		{
			parser.CheckCertifications();

			if (profileNameRequired && string.IsNullOrEmpty(ProfileName))
			{
				throw new CommandLineException("ProfileName [-p] is required.");
			}
		}
	}
}

namespace Valsalor.Library.Infrastructure.Commandline
{
	public delegate void ShowMessageHandler(string message, string header, bool isError);

	/// <summary>
	/// Where command line parsing reports its messages; a program without a console (WPF) sets its own renderer.
	/// </summary>
	public static class CommandlineParser
	{
		public static ShowMessageHandler? ShowMessageDelegate { get; set; }
	}
}
