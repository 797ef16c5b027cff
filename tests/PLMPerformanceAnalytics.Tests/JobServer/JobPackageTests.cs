/*
 * Exercises job generation without a database: variable replacement, packing the job folder, and
 * building the job clients' resources archive. Each test instance creates its own temp root,
 * registers code-page encodings and initializes the process-wide ApplicationPaths to that root;
 * Dispose deletes the root recursively. A fixed metric serie, measurement definition and job
 * client supply one script-parameter line each, and CreateReplacer builds a GitterVariableReplacer
 * for a chosen client mode. Tests call ReplaceVariables, JobGenerator's private PackJobZip through
 * reflection, or ServerProvidedResources.Get, and read the resulting archives with SevenZipFacade.
 */
using System.Net;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Service;
using Valsalor.Library.Tools;
using VALSALOR.PlmJobManager.JobServer.ClientCommunication;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Tests.JobServer;

/// <summary>
/// Job generation past the database: variables replaced per file type, the job folder packed as JobGenerator does.
/// </summary>
[Collection(JobServerCollection.Name)]
public sealed class JobPackageTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets a fresh root.
    /// </summary>
    private readonly DirectoryInfo root = Directory.CreateTempSubdirectory("ppa-jobs-");
    /// <summary>
    /// Serie and definition each carry one parameter line; they are the first two lines of
    /// #JobScriptParametersExtended#.
    /// </summary>
    private readonly MetricSerie metricSerie = new(Guid.NewGuid()) { MeasurementScriptParameters = "set Serie=1", MeasurementDefinition = new(Guid.NewGuid()) { ScriptParameters = "set Definition=2" } };
    private readonly JobClient jobClient = new(Guid.NewGuid()) { HostName = "jc1", ScriptParameters = "set Client=3" };

    public JobPackageTests()
    {
        // Needed for Encoding.GetEncoding(1252) in the packing test, since code-page encodings
        // must be registered before use on .NET.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // The parser's error text is passed as the assertion message, so a failed parse shows why.
        Assert.True(CommandlineArguments.TryParse(["--PLMPerf_Root_DP", root.FullName, "-p", "Jobs"], out var arguments, out var errors), errors);
        // From here on ApplicationPaths.Current resolves every folder below the temp root.
        ApplicationPaths.Initialize(arguments);
    }

    public void Dispose() => root.Delete(true);

    /// <summary>
    /// The replacer's first dependency is passed as null!; the tests only reach code paths that do
    /// not need it.
    /// </summary>
    private GitterVariableReplacer CreateReplacer(HostInfo_cls.ClientMode clientMode) =>
        new(null!, new HostInfo_cls { HostName = "jc1", JobClientMode = clientMode }, jobClient, metricSerie, new GitterVariableReplacerValues
        {
            JobName = "Ping", JobNameUnique = "S1_Ping_0000007", JobIdentification = metricSerie.Id.ToString(), AdditionalTextFileWildcards = [], IsLocalJobClientConnection = true,
        });

    /// <summary>
    /// #JobScriptParametersExtended# collects the parameters of serie, definition and client; script types with a
    /// known syntax also get the debug/test mode variables of the client's mode in that syntax.
    /// </summary>
    [Theory]
    [InlineData("RunJob.cmd", "set JobMgr_Debug=ON|set JobMgr_IsDebugMode=YES|set JobMgr_Test=ON|set JobMgr_IsTestMode=YES")]
    [InlineData("RunJob.ps1", "${JobMgr_Debug} = \"ON\" |${JobMgr_IsDebugMode} = \"YES\" |${JobMgr_Test} = \"ON\" |${JobMgr_IsTestMode} = \"YES\" ")]
    [InlineData("query.SQL", "DECLARE @JobMgr_Debug NVARCHAR(MAX) = N'ON'|DECLARE @JobMgr_IsDebugMode NVARCHAR(MAX) = N'YES'|DECLARE @JobMgr_Test NVARCHAR(MAX) = N'ON'|DECLARE @JobMgr_IsTestMode NVARCHAR(MAX) = N'YES'")]
    [InlineData("run.sh", "export JobMgr_Debug=ON|export JobMgr_IsDebugMode=YES|export JobMgr_Test=ON|export JobMgr_IsTestMode=YES")]
    [InlineData("notes.txt", "")]
    public void ScriptParameters_AreExtendedByTheModeVariablesInTheScriptsSyntax(string fileNE, string modeLines)
    {
        // IsDiag makes the replacer emit both the debug and the test variables listed in the data
        // rows.
        var replacer = CreateReplacer(HostInfo_cls.ClientMode.IsDiag);

        var text = replacer.ReplaceVariables(fileNE, "#JobScriptParametersExtended#");

        // Expected lines: serie, definition, client, then the mode lines. For notes.txt,
        // RemoveEmptyEntries turns the empty string into no extra lines, leaving exactly three.
        string[] expected = ["set Serie=1", "set Definition=2", "set Client=3", .. modeLines.Split('|', StringSplitOptions.RemoveEmptyEntries)];
        Assert.Equal(expected, text.Split(Environment.NewLine));
        // True exactly for the four script types that have a syntax for the mode lines; false for
        // .txt.
        Assert.Equal(modeLines != "", replacer.CanFormatVariables(fileNE));
    }

    /// <summary>
    /// The job folder, its include script and zzJobToExecute.xml go into the package; text files get their variables
    /// replaced and keep their encoding, other files stay as they are, ignored files are left out.
    /// </summary>
    [Fact]
    public void JobPackage_HoldsTheJobFolderWithVariablesReplaced_TheIncludeAndTheJob_NotTheIgnoredFiles()
    {
        var scripts = ApplicationPaths.Current.CustomJobScripts_Root_DP;
        var jobFolder = Directory.CreateDirectory(Path.Combine(scripts, "Ping"));
        Directory.CreateDirectory(Path.Combine(jobFolder.FullName, "sub"));
        Directory.CreateDirectory(Path.Combine(scripts, "lib"));
        var cp1252 = Encoding.GetEncoding(1252);
        // Written with a UTF-8 BOM. The PLMPerf_10-JobScriptsInc_Lib line points at
        // lib/helper.cmd, which the expected names show packed at the archive root.
        File.WriteAllText(Path.Combine(jobFolder.FullName, "RunJob.cmd"), "rem #JobName# #JobIdentification#\r\nset PLMPerf_10-JobScriptsInc_Lib=\"lib/helper.cmd\"\r\n", new UTF8Encoding(true));
        // Encoding.Unicode writes a UTF-16 BOM, which the packed file must keep in front of the
        // replaced text.
        File.WriteAllText(Path.Combine(jobFolder.FullName, "readme.txt"), "Job #JobRule.JobName# in #PLMPerf_Root_DP#", Encoding.Unicode);
        // Raw code-page-1252 bytes without a BOM; ü and ß must come back as the same single bytes.
        File.WriteAllBytes(Path.Combine(jobFolder.FullName, "sub", "legacy.bat"), cp1252.GetBytes("echo Grüße #JobName#"));
        // Not treated as text, so its placeholder must survive unchanged.
        File.WriteAllText(Path.Combine(jobFolder.FullName, "sub", "data.bin"), "#JobName#");
        // Neither this file nor the next one appears in the expected archive names, so packing
        // leaves them out.
        File.WriteAllText(Path.Combine(jobFolder.FullName, "old.bak"), "");
        File.WriteAllText(Path.Combine(jobFolder.FullName, "zzTracActionInfo_log.txt"), "");
        File.WriteAllText(Path.Combine(scripts, "lib", "helper.cmd"), "echo #JobRule.JobName#");

        var job = new JobToExecute_cls("S1_Ping_0000007", 1, "RunJob.cmd", "") { JobIdentification = metricSerie.Id.ToString() };
        // Null dependencies suffice, since PackJobZip is called directly and bypasses the
        // connection handling they serve.
        var generator = new JobGenerator(null!, null!, NullLogger<JobClientConnectionHandler>.Instance, null!, new HostInfo_cls(), jobClient, new IPEndPoint(IPAddress.Loopback, 1), ConnectionContext.GetNext());
        // PackJobZip is private, so it is called through reflection, with arguments in its
        // parameter order.
        var package = (FileInfo)typeof(JobGenerator).GetMethod("PackJobZip", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(generator, [job, metricSerie, jobFolder.FullName, "RunJob.cmd", CreateReplacer(HostInfo_cls.ClientMode.LIVE), CancellationToken.None])!;

        // The archive is named after JobPaketName plus .7z.
        Assert.Equal("S1_Ping_0000007.7z", package.Name);
        using var archive = package.OpenRead();
        using var extractor = SevenZipFacade.GetExtractor(archive);
        byte[] Entry(string name)
        {
            using var stream = new MemoryStream();
            extractor.ExtractFile(name, stream);
            return stream.ToArray();
        }

        // Entries from the subfolder keep their relative path. Both lists are sorted, so packing
        // order does not matter.
        string[] expectedNames = ["RunJob.cmd", "readme.txt", Path.Combine("sub", "legacy.bat"), Path.Combine("sub", "data.bin"), "zzJobToExecute.xml", "helper.cmd"];
        Assert.Equal(expectedNames.Order(), extractor.ArchiveFileNames.Order());
        // #JobName# becomes the unique package name S1_Ping_0000007, while #JobRule.JobName# in
        // readme and helper becomes just Ping.
        Assert.Equal(new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes($"rem S1_Ping_0000007 {metricSerie.Id}\r\nset PLMPerf_10-JobScriptsInc_Lib=\"lib/helper.cmd\"\r\n")), Entry("RunJob.cmd"));
        Assert.Equal(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes($"Job Ping in {ApplicationPaths.Current.PLMPerf_Root_DP}")), Entry("readme.txt"));
        Assert.Equal(cp1252.GetBytes("echo Grüße S1_Ping_0000007"), Entry(Path.Combine("sub", "legacy.bat")));
        Assert.Equal("#JobName#", Encoding.UTF8.GetString(Entry(Path.Combine("sub", "data.bin"))));
        Assert.Equal("echo Ping", Encoding.UTF8.GetString(Entry("helper.cmd")));
        // The packed job is deserialized and must match the sent job in name, identification and
        // generation timestamp.
        var packedJob = new JF_ObjectSerialization_cls().ReadFromXMLString<JobToExecute_cls>(Encoding.UTF8.GetString(Entry("zzJobToExecute.xml")));
        Assert.Equal((job.JobPaketName, job.JobIdentification, job.JobGenerationTimestampUtc), (packedJob.JobPaketName, packedJob.JobIdentification, packedJob.JobGenerationTimestampUtc));
        // The archive is disposed explicitly before the delete, which would otherwise run while
        // the file is still open for reading.
        archive.Dispose();
        package.Delete();
    }

    /// <summary>
    /// The resources archive for the job clients holds the common files and the profile's, the profile's winning;
    /// its version is its write time in whole seconds, and it is built once.
    /// </summary>
    [Fact]
    public async Task ServerProvidedResources_MergeCommonAndProfileFiles_ProfileWins_BuiltOnce()
    {
        var paths = ApplicationPaths.Current;
        // Profile files go into the custom folder, including a subfolder; shared.txt exists in
        // both folders with different content.
        Directory.CreateDirectory(Path.Combine(paths.CustomServerProvidedResources_DP, "bin"));
        Directory.CreateDirectory(paths.CommonServerProvidedResources_DP);
        File.WriteAllText(Path.Combine(paths.CommonServerProvidedResources_DP, "common.txt"), "common");
        File.WriteAllText(Path.Combine(paths.CommonServerProvidedResources_DP, "shared.txt"), "common");
        File.WriteAllText(Path.Combine(paths.CustomServerProvidedResources_DP, "shared.txt"), "profile");
        File.WriteAllText(Path.Combine(paths.CustomServerProvidedResources_DP, "bin", "tool.cmd"), "profile");
        var resources = new ServerProvidedResources(NullLogger<ServerProvidedResources>.Instance, new Valsalor.InfoSys.VirtualInfoSys(new()) { NLogOutputIsEnabled = false });

        var (exists, archiveFile, version) = await resources.Get("");

        Assert.True(exists);
        // The archive handed out is the profile's deployment file.
        Assert.Equal(paths.CustomServerProvidedResources_Deploy_DPNE, archiveFile!.FullName);
        Assert.Equal(resources.GetVersionTimestamp(archiveFile.LastWriteTimeUtc), version);
        // Whole seconds: the version's ticks divide evenly by TicksPerSecond.
        Assert.Equal(0, version.Ticks % TimeSpan.TicksPerSecond);
        // The common files are deployed as their own archive as well.
        Assert.True(File.Exists(paths.CommonServerProvidedResources_Deploy_DPNE));
        using (var archive = archiveFile.OpenRead())
        using (var extractor = SevenZipFacade.GetExtractor(archive))
        {
            // shared.txt appears once in the merged archive, and its content below is the
            // profile's.
            Assert.Equal(new[] { Path.Combine("bin", "tool.cmd"), "common.txt", "shared.txt" }, extractor.ArchiveFileNames.Order());
            using var shared = new MemoryStream();
            extractor.ExtractFile("shared.txt", shared);
            Assert.Equal("profile", Encoding.UTF8.GetString(shared.ToArray()));
        }

        // A second Get must leave the archive's write time unchanged, meaning it was not rebuilt.
        var lastWrite = archiveFile.LastWriteTimeUtc;
        Assert.Equal((true, lastWrite), ((await resources.Get("")).ArchiveExists, new FileInfo(archiveFile.FullName).LastWriteTimeUtc));
    }
}
