namespace VALSALOR.PlmJobManager.JobServer.ClientCommunication;

/// <summary>
/// One packet exchanged between job server and job client; files travel inside it as bytes.
/// </summary>
public class TransportPaket_cls
{
    public TransportPaket_cls()
    {
    }

    public TransportPaket_cls(PaketTyp paketType)
    {
        PaketType = paketType;
    }

    public TransportPaket_cls(Command command) : this(PaketTyp.Command)
    {
        Command = command;
    }

    public TransportPaket_cls(string notificationMessage) : this(PaketTyp.NotificationMessage)
    {
        NotificationMessage = notificationMessage;
    }

    /// <summary>
    /// The job and its package; the package is read into the packet, so the file may be deleted afterwards.
    /// </summary>
    public TransportPaket_cls(JobToExecute_cls jobToExecute, FileInfo jobPackage) : this(PaketTyp.Job)
    {
        JobToExecute = jobToExecute;
        AddFile(FileType.JobPackage, jobPackage);
    }

    public PaketTyp PaketType { get; set; }
    public Command Command { get; set; }
    public string? NotificationMessage { get; set; }
    public HostInfo_cls? HostInfo { get; set; }
    public JobToExecute_cls? JobToExecute { get; set; }
    public ExecutingJobInfo_cls? ExecutedJobInfo { get; set; }
    public ErrorInformation_cls? ErrorInformation { get; set; }
    public List<FileInformation_cls> Files { get; set; } = [];

    public void AddFile(FileType fileType, FileInfo file)
    {
        Files.Add(new FileInformation_cls { FileType = fileType, File_NE = file.Name, FileContent = File.ReadAllBytes(file.FullName) });
    }

    /// <summary>
    /// The first file of the given type; <paramref name="fileInformation"/> is left as it is when there is none.
    /// </summary>
    public bool TryGetFile(FileType fileType, ref FileInformation_cls? fileInformation)
    {
        var found = Files.FirstOrDefault(x => x.FileType == fileType);
        if (found == null)
        {
            return false;
        }

        fileInformation = found;
        return true;
    }

    public IEnumerable<FileInformation_cls> GetAllFiles() => Files;

    public override string ToString() =>
        $"{PaketType}" + (PaketType == PaketTyp.Command || Command != Command.None ? $" {Command}" : "") +
        (NotificationMessage != null ? $" \"{NotificationMessage}\"" : "") + (Files.Count > 0 ? $" ({Files.Count} file(s))" : "");
}

/// <summary>
/// A file carried in a packet.
/// </summary>
public class FileInformation_cls
{
    public FileType FileType { get; set; }
    public string File_NE { get; set; } = "";
    public byte[] FileContent { get; set; } = [];
}

/// <summary>
/// An error reported by the other side. Only the messages travel; <see cref="ErrorException"/> is rebuilt from them.
/// </summary>
public class ErrorInformation_cls
{
    private Exception? errorException;

    public string ErrorMessage { get; set; } = "";
    public string? ExceptionMessage { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public Exception ErrorException
    {
        get => errorException ??= new Exception(ExceptionMessage ?? ErrorMessage);
        set
        {
            errorException = value;
            ExceptionMessage = value?.Message;
        }
    }
}
