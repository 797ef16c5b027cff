using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Service;
using SevenZip;
using Valsalor.Library.Tools;
using VALSALOR.PlmJobManager.JobServer.ClientCommunication;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Tests.JobServer;

/// <summary>
/// The result side past the database: the result archive a job client sends and what JobResultHandler reads from it.
/// </summary>
public sealed class JobResultTests
{
    private static byte[] ResultArchive(IDictionary<string, byte[]> files)
    {
        var archivePath = Path.Combine(Path.GetTempPath(), $"ppa-result-{Guid.NewGuid()}.7z");
        var compressor = SevenZipFacade.GetCompressor();
        compressor.ArchiveFormat = OutArchiveFormat.SevenZip;
        compressor.CompressStreamDictionary(files.ToDictionary(x => x.Key, x => (Stream)new MemoryStream(x.Value)), archivePath, "");
        var bytes = File.ReadAllBytes(archivePath);
        File.Delete(archivePath);
        return bytes;
    }

    /// <summary>
    /// A result without a metric serie id in its job info takes the DNF path: the handler looks for the job it sent
    /// (zzJobToExecute.xml) in the archives of the packet; here that job has no serie id either, so nothing is stored.
    /// </summary>
    [Fact]
    public async Task ResultWithoutMetricSerieId_TakesTheDnfPath_ReadingTheSentJobFromTheArchive()
    {
        var sentJob = new MemoryStream();
        new JF_ObjectSerialization_cls().WriteToXML_Stream(new JobToExecute_cls("S1_Ping_0000007", 1, "RunJob.cmd") { JobIdentification = "not-a-serie" }, sentJob);
        var result = new TransportPaket_cls(PaketTyp.JobResult) { ExecutedJobInfo = new ExecutingJobInfo_cls { Name = "S1_Ping_0000007", JobIdentification = "" } };
        result.Files.Add(new FileInformation_cls { FileType = FileType.Other, File_NE = "notes.txt", FileContent = [1] });
        result.Files.Add(new FileInformation_cls { FileType = FileType.MeasureResult, File_NE = "S1_Ping_0000007.7z", FileContent = ResultArchive(new Dictionary<string, byte[]> { ["zzJobToExecute.xml"] = sentJob.ToArray() }) });
        var log = new CapturingLoggerProvider();
        var handler = new JobResultHandler(new JobClient(Guid.NewGuid()), result, ConnectionContext.GetNext(), new Microsoft.Extensions.Logging.Logger<JobResultHandler>(new Microsoft.Extensions.Logging.LoggerFactory([log])), null!, null!);

        await handler.ProcessJobResultPackage(CancellationToken.None);

        var messages = log.Entries.Select(x => x.Message).ToList();
        Assert.Contains(messages, x => x.Contains("does not have a valid MetricSerie Id in the JobIdentification"));
        Assert.Contains(messages, x => x.Contains("Skipping result file \"notes.txt\""));
        Assert.Contains(messages, x => x.Contains("JobToExecute does not have a valid Guid in the JobIdentification and cannot be processed. (JobIdentification=not-a-serie)"));
        Assert.Contains(messages, x => x.Contains("Did not find original JobToExecute information"));
    }
}
