using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace PLMPerformanceAnalytics;

/// <summary>
/// Shows a job log archive: a zip archive is extracted into a folder of its own under the user's temporary
/// directory, which is then opened; any other file is opened with the program Windows associates.
/// </summary>
public static class ZipArchiveHandling
{
    private static string TempRoot_DP => Path.Combine(Path.GetTempPath(), "PLMPerformanceAnalytics", "JobLogs");

    public static async Task ShowArchive(string archiveFilePath)
    {
        string targetDirectory = Path.Combine(TempRoot_DP, Path.GetFileNameWithoutExtension(archiveFilePath));
        bool extracted = await Task.Run(() =>
        {
            try
            {
                if (Directory.Exists(targetDirectory))
                    Directory.Delete(targetDirectory, true);
                ZipFile.ExtractToDirectory(archiveFilePath, targetDirectory);
                return true;
            }
            catch (InvalidDataException)
            {
                // Not a zip archive.
                return false;
            }
        });

        Process.Start(new ProcessStartInfo(extracted ? targetDirectory : archiveFilePath) { UseShellExecute = true });
    }

    /// <summary>
    /// Writes the archive bytes under <paramref name="fileName"/> into the temporary directory and shows it.
    /// </summary>
    public static async Task ShowArchive(string fileName, byte[] data)
    {
        Directory.CreateDirectory(TempRoot_DP);
        string archiveFilePath = Path.Combine(TempRoot_DP, Path.GetFileName(fileName));
        await File.WriteAllBytesAsync(archiveFilePath, data);
        await ShowArchive(archiveFilePath);
    }
}
