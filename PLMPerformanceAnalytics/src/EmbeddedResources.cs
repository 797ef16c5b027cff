using System.IO;

namespace PLMPerformanceAnalytics;

/// <summary>
/// Defaults shipped inside the client assembly. A default that is not embedded reads as empty text.
/// </summary>
public static class EmbeddedResources
{
    /// <summary>
    /// The job manager tool actions used when neither a file, the service nor the settings hold any: the
    /// embedded resource ending in "JobManagerCmdToolsActions.xml".
    /// </summary>
    public static string JobManagerCmdToolsActionsXml => ReadText("JobManagerCmdToolsActions.xml");

    private static string ReadText(string resourceNameEnd)
    {
        var assembly = typeof(EmbeddedResources).Assembly;
        string? resourceName = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(resourceNameEnd, StringComparison.OrdinalIgnoreCase));
        if (resourceName is null)
            return "";
        using Stream stream = assembly.GetManifestResourceStream(resourceName)!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
