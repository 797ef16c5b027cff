namespace VALSALOR.PlmJobManager.JobServer.ClientCommunication;

/// <summary>
/// A job the server sends to a job client; written as zzJobToExecute.xml into the job package.
/// </summary>
public class JobToExecute_cls
{
    public JobToExecute_cls()
    {
    }

    public JobToExecute_cls(string jobName, int executionCount, string jobScriptNE) : this(jobName, executionCount, jobScriptNE, "")
    {
    }

    public JobToExecute_cls(string jobName, int executionCount, string jobScriptNE, string startParameters)
    {
        JobName = jobName;
        ExecutionCount = executionCount;
        JobScript_NE = jobScriptNE;
        StartParameters = startParameters;
        JobGenerationTimestampUtc = DateTime.UtcNow;
    }

    public string JobName { get; set; } = "";
    public int ExecutionCount { get; set; }
    public string JobScript_NE { get; set; } = "";
    public string StartParameters { get; set; } = "";
    public string JobIdentification { get; set; } = "";
    public string SerialExecutionGroupName { get; set; } = "";
    public DateTime JobGenerationTimestampUtc { get; set; }
    public DateTime? JobSentToJobClientTimestampUtc { get; set; }

    public string JobPaketName => JobName;
}

/// <summary>
/// A job as the client reports it: executing, waiting, or finished (with a job result).
/// </summary>
public class ExecutingJobInfo_cls
{
    public string Name { get; set; } = "";
    public string JobIdentification { get; set; } = "";
    public string SerialExecutionGroupName { get; set; } = "";
    public DateTime JobGenerationTimestampUtc { get; set; }
    public DateTime JobSentToJobClientTimestampUtc { get; set; }
    public DateTime StartTimeUTC { get; set; }
    public DateTime EndTimeUTC { get; set; }
    public DateTime? JobInfoReceivedByJobServerTimestampUtc { get; set; }
}
