using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using JF.PlmJobManager.JobServer.SubActions;
using Microsoft.Win32;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Controllers;

/// <summary>
/// The custom job scripts of the current profile (<c>ApplicationPaths.CustomJobScripts_Root_DP</c>): selecting a
/// script, editing it with PSPad (from the root's 03-BinPublic, else the program Windows associates) and the
/// sub-action settings files kept beside it. Script paths are relative to the scripts root.
/// </summary>
public static class CustomClientScriptsManager
{
    private const string ScriptEditorExeFileNE = "PSPad.exe";
    private const string SubActionSettingsFilePattern = "*_#*_#*.xml";

    private static readonly XmlSerializer SubActionSettingsSerializer = new(typeof(SubActionSettings));

    /// <summary>
    /// True when the application paths are known, so the scripts root can be reached.
    /// </summary>
    public static bool IsAvailable => TryGetScriptsRoot(out _, out _);

    /// <summary>
    /// Like <see cref="IsAvailable"/>, telling the user why the scripts are not available.
    /// </summary>
    public static bool CheckAvailabilityWithNotAvailableReasonMessage()
    {
        if (TryGetScriptsRoot(out _, out string reason))
            return true;
        WpfMessageBox.Show($"The custom job scripts are not available: {reason}", "Custom job scripts", MessageBoxButton.OK, MessageBoxImage.Warning);
        return false;
    }

    /// <summary>
    /// Lets the user pick a script under the scripts root, starting at <paramref name="currentScriptPath"/>. A file
    /// outside the root is refused.
    /// </summary>
    public static bool TrySelectClientScript(string? currentScriptPath, out string selectedScriptPath)
    {
        selectedScriptPath = currentScriptPath ?? "";
        if (!TryGetScriptsRoot(out string root, out _))
            return false;

        string currentFile = GetScriptFilePath(root, currentScriptPath);
        var dialog = new OpenFileDialog
        {
            Title = "Select custom job script",
            InitialDirectory = Directory.Exists(Path.GetDirectoryName(currentFile)) ? Path.GetDirectoryName(currentFile) : root,
            FileName = File.Exists(currentFile) ? Path.GetFileName(currentFile) : "",
            Filter = "All files (*.*)|*.*",
            CheckFileExists = true,
        };
        if (dialog.ShowDialog() != true)
            return false;

        string relativePath = Path.GetRelativePath(root, dialog.FileName);
        if (relativePath.StartsWith("..", StringComparison.Ordinal) || Path.IsPathRooted(relativePath))
        {
            WpfMessageBox.Show($"The script must lie inside the custom job scripts directory '{root}'.", "Select custom job script", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
        selectedScriptPath = relativePath;
        return true;
    }

    /// <summary>
    /// Opens the script in PSPad, or with the program Windows associates when PSPad is not in 03-BinPublic.
    /// </summary>
    public static async Task EditClientScriptAsync(string? scriptPath)
    {
        if (!TryGetScriptsRoot(out string root, out _))
            return;
        string scriptFile = GetScriptFilePath(root, scriptPath);
        if (!File.Exists(scriptFile))
        {
            WpfMessageBox.Show($"The script '{scriptFile}' does not exist.", "Edit custom job script", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        (bool _, string? editorExe, string? _) = await ApplicationPaths.TryGetBinPublicExePathAsync(ScriptEditorExeFileNE);
        var startInfo = !string.IsNullOrEmpty(editorExe) && File.Exists(editorExe)
            ? new ProcessStartInfo(editorExe) { ArgumentList = { scriptFile }, UseShellExecute = false }
            : new ProcessStartInfo(scriptFile) { UseShellExecute = true };
        Process.Start(startInfo);
    }

    /// <summary>
    /// The directory that holds the script <paramref name="scriptPath"/> (and its sub-action settings files); the
    /// scripts root for an empty path.
    /// </summary>
    public static string GetClientScripts_DP(string? scriptPath)
    {
        if (!TryGetScriptsRoot(out string root, out string reason))
            throw new InvalidOperationException($"The custom job scripts are not available: {reason}");
        return string.IsNullOrEmpty(scriptPath) ? root : Path.GetDirectoryName(GetScriptFilePath(root, scriptPath)) ?? root;
    }

    /// <summary>
    /// The sub-action settings files in <paramref name="clientScriptsDirectoryPath"/>, in file name order; files
    /// that cannot be read are skipped.
    /// </summary>
    public static IEnumerable<SubActionSettings> LoadSubActionSettingsFromFiles(string clientScriptsDirectoryPath)
    {
        if (!Directory.Exists(clientScriptsDirectoryPath))
            yield break;
        foreach (string file in Directory.GetFiles(clientScriptsDirectoryPath, SubActionSettingsFilePattern).Order(StringComparer.OrdinalIgnoreCase))
        {
            SubActionSettings? settings = null;
            try
            {
                using var stream = File.OpenRead(file);
                settings = SubActionSettingsSerializer.Deserialize(stream) as SubActionSettings;
            }
            catch (InvalidOperationException)
            {
            }
            if (settings != null)
                yield return settings;
        }
    }

    /// <summary>
    /// Writes one file per sub-action and deletes the sub-action files that no longer belong to one.
    /// </summary>
    public static void UpdateSubActionSettingsFiles(string clientScriptsDirectoryPath, IEnumerable<SubActionSettings> subActionSettings)
    {
        Directory.CreateDirectory(clientScriptsDirectoryPath);
        var written = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var settings in subActionSettings)
        {
            string file = Path.Combine(clientScriptsDirectoryPath, GetSubActionSettingsFileName(settings));
            using (var stream = File.Create(file))
                SubActionSettingsSerializer.Serialize(stream, settings);
            written.Add(file);
        }
        foreach (string file in Directory.GetFiles(clientScriptsDirectoryPath, SubActionSettingsFilePattern))
        {
            if (!written.Contains(file))
                File.Delete(file);
        }
    }

    /// <summary>
    /// "Name_#Action_#Subaction.xml", forbidden file name characters replaced by "_".
    /// </summary>
    private static string GetSubActionSettingsFileName(SubActionSettings settings)
        => $"{JF_ToolsFile.FileNameRemoveForbiddenChars(settings.Name, "_")}_#{JF_ToolsFile.FileNameRemoveForbiddenChars(settings.Action, "_")}_#{JF_ToolsFile.FileNameRemoveForbiddenChars(settings.Subaction, "_")}.xml";

    private static string GetScriptFilePath(string root, string? scriptPath)
        => Path.GetFullPath(Path.Combine(root, scriptPath ?? ""));

    private static bool TryGetScriptsRoot(out string root, out string reason)
    {
        root = "";
        try
        {
            if (!ApplicationPaths.TryGetCurrent(out ApplicationPaths? applicationPaths))
            {
                reason = "the application paths could not be requested from the application service.";
                return false;
            }
            root = applicationPaths.CustomJobScripts_Root_DP;
            reason = "";
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            reason = ex.Message;
            return false;
        }
    }
}
