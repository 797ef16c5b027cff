using System.Diagnostics.CodeAnalysis;

namespace PLMPerformanceAnalytics.Model
{
	/// <summary>
	/// The folder layout of a PLMPerf root directory and one custom profile, shared by the client and the service:
	/// <code>
	/// &lt;PLMPerf_Root_DP&gt;/02-Profiles/&lt;ProfileName&gt;/                  CustomProfile_DP
	/// &lt;PLMPerf_Root_DP&gt;/02-Profiles/&lt;ProfileName&gt;/ServiceConfiguration.json    ConfigurationFile_DPNE
	/// &lt;PLMPerf_Root_DP&gt;/02-Profiles/&lt;ProfileName&gt;/10-JobScripts/    CustomJobScripts_Root_DP
	/// </code>
	/// Directory paths end with a directory separator. Getters of sub folders create them unless
	/// <see cref="SuppressDirectoryCreation"/> is in effect; the profile folder itself is only created together
	/// with the configuration file by <see cref="ConfigurationFile"/>.
	/// </summary>
	public abstract class ApplicationPathsBase<T> where T : ApplicationPathsBase<T>, new()
	{
		public const string ProfilesFolderName = "02-Profiles";
		public const string ConfigurationFileNE = "ServiceConfiguration.json";

		private static T? current;

		[ThreadStatic]
		private static int suppressDirectoryCreationCount;

		public abstract string ApplicationName { get; }

		public string PLMPerf_Root_DP { get; private set; } = "";
		public string ProfileName { get; private set; } = "";

		public string CustomProfile_DP => WithSeparator(Path.Combine(PLMPerf_Root_DP, ProfilesFolderName, ProfileName));

		public string ConfigurationFile_DPNE => Path.Combine(CustomProfile_DP, ConfigurationFileNE);

		/// <summary>
		/// The configuration file of the profile; a missing file (and profile folder) is created with the
		/// content of <see cref="CreateNewConfigurationFileJson"/>.
		/// </summary>
		public string ConfigurationFile
		{
			get
			{
				var configurationFile = ConfigurationFile_DPNE;
				if (!File.Exists(configurationFile) && suppressDirectoryCreationCount == 0)
				{
					Directory.CreateDirectory(CustomProfile_DP);
					File.WriteAllText(configurationFile, CreateNewConfigurationFileJson());
				}

				return configurationFile;
			}
		}

		public string CustomJobScripts_Root_DP => EnsureDirectory(Path.Combine(CustomProfile_DP, "10-JobScripts"));

		public string GetJobManagerCmdToolsActionsXmlPath() => Path.Combine(CustomProfile_DP, "JobManagerCmdToolsActions.xml");

		/// <summary>
		/// The content written to a new configuration file.
		/// </summary>
		protected abstract string CreateNewConfigurationFileJson();

		protected static string EnsureDirectory(string directoryPath)
		{
			directoryPath = WithSeparator(directoryPath);
			if (suppressDirectoryCreationCount == 0)
			{
				Directory.CreateDirectory(directoryPath);
			}

			return directoryPath;
		}

		protected static string WithSeparator(string directoryPath) =>
			Path.EndsInDirectorySeparator(directoryPath) ? directoryPath : directoryPath + Path.DirectorySeparatorChar;

		public static T GetInitializedInstance(string plmPerfRootDirectoryPath, string profileName)
		{
			var instance = new T();
			ApplicationPathsBase<T> paths = instance;
			paths.PLMPerf_Root_DP = WithSeparator(plmPerfRootDirectoryPath);
			paths.ProfileName = profileName;
			return instance;
		}

		public static bool TryGetCurrent([MaybeNullWhen(false)] out T applicationPaths)
		{
			applicationPaths = current;
			return applicationPaths != null;
		}

		public static void SetAsCurrent(T applicationPaths)
		{
			current = applicationPaths;
		}

		/// <summary>
		/// While the returned object is not disposed, path getters on this thread create no directories or files.
		/// </summary>
		public static IDisposable SuppressDirectoryCreation()
		{
			suppressDirectoryCreationCount++;
			return new DirectoryCreationSuppression();
		}

		private sealed class DirectoryCreationSuppression : IDisposable
		{
			private bool disposed;

			public void Dispose()
			{
				if (!disposed)
				{
					disposed = true;
					suppressDirectoryCreationCount--;
				}
			}
		}
	}
}
