namespace PLMPerformanceAnalytics.Model;

/// <summary>
/// Names used across the solution; renaming one changes folder names or the pipe the client and
/// service connect to.
/// </summary>
public static class Constants
{
    // name of applicaion inside the solution, folder names etc...
    public const string ApplicationName = "PLMPerformanceAnalytics";

    // name of application that is shown in the GUI
    public const string ApplicationDisplayName = "PLM Performance Analytics";

    /// <summary>
    /// The GRPC Named Pipes channel name.
    /// The pipe name should be:
    /// *Case-insensitive
    /// *Match the regular expression [a-zA-Z0-9\.\-_]+
    /// *Not exceed 256 characters in length
    /// </summary>
    public const string GrpcNamedPipesChannelName = "PLMPerformanceAnalytics.Service";
}
