using System.Reflection;
using System.Text;
using JobManagerContract.MeasureJobResults;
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
    private const string MeasureJobResultsXml = """
        <?xml version="1.0" encoding="utf-8"?>
        <MeasureJobResults>
          <JobResultCode>OK</JobResultCode>
          <JobResultMessage>Ping done</JobResultMessage>
          <AdditionalData>
            <Value Name="SourceIpAddress">127.0.0.1</Value>
            <Value Name="HopCount">3</Value>
          </AdditionalData>
          <MeasureResults>
            <MeasureResult_cls>
              <TargetMetricSerieIdentifier />
              <MetricTimestampUTC>2026-03-01T10:05:00.123Z</MetricTimestampUTC>
              <MeasuredValue>12.5</MeasuredValue>
              <AdditionalData>
                <Value Name="SentCount">4</Value>
                <Value Name="AverageRoundTrip">12.75</Value>
              </AdditionalData>
            </MeasureResult_cls>
            <MeasureResult_cls>
              <TargetMetricSerieIdentifier>Ping * (backup)</TargetMetricSerieIdentifier>
              <MetricTimestampUTC>2026-03-01T10:06:00Z</MetricTimestampUTC>
              <MeasuredValue>NaN</MeasuredValue>
            </MeasureResult_cls>
          </MeasureResults>
        </MeasureJobResults>
        """;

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
    /// MeasureJobResults.xml is taken from the archive as JobResultHandler does and read into the job's results and
    /// additional data (names case-insensitive, defaults for what is missing or no number).
    /// </summary>
    [Fact]
    public void ResultArchive_IsReadIntoResultsAndAdditionalData()
    {
        var archive = ResultArchive(new Dictionary<string, byte[]> { ["Logs/ping.log"] = [1, 2], ["MeasureJobResults.xml"] = Encoding.UTF8.GetBytes(MeasureJobResultsXml) });

        using var extractor = SevenZipFacade.GetExtractor(new MemoryStream(archive));
        Assert.Contains("MeasureJobResults.xml", extractor.ArchiveFileNames);
        using var xml = new MemoryStream();
        extractor.ExtractFile("MeasureJobResults.xml", xml);
        var results = MeasureJobResults_cls.FromXmlBytes(xml.ToArray());

        Assert.Equal(("OK", "Ping done", ""), (results.JobResultCode, results.JobResultMessage, results.JobResultReport));
        Assert.Equal(("127.0.0.1", 3, -1, true, false), (results.AdditionalData.GetString("sourceipaddress", ""), results.AdditionalData.GetInteger("HopCount", -1),
            results.AdditionalData.GetInteger("SourceIpAddress", -1), results.AdditionalData.HasValue("HopCount"), results.AdditionalData.HasValue("Route")));
        Assert.Equal(2, results.MeasureResults.Count);
        var (first, second) = (results.MeasureResults[0], results.MeasureResults[1]);
        Assert.Equal(("", new DateTime(2026, 3, 1, 10, 5, 0, 123, DateTimeKind.Utc), DateTimeKind.Utc, 12.5f), (first.TargetMetricSerieIdentifier, first.MetricTimestampUTC, first.MetricTimestampUTC.Kind, first.MeasuredValue));
        Assert.Equal((4, 12.75, 0d, "x"), (first.AdditionalData.GetInteger("SentCount", 0), first.AdditionalData.GetDouble("AverageRoundTrip", 0), first.AdditionalData.GetDouble(null, 0), first.AdditionalData.GetString("Route", "x")));
        Assert.Equal(("Ping * (backup)", float.NaN), (second.TargetMetricSerieIdentifier, second.MeasuredValue));
        Assert.Equal((short)13, JobResultHandler.ExtractRoundTripMillisecondsFromAdditionalData(first.AdditionalData, "AverageRoundTrip"));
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
