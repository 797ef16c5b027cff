/*
 * Marked obsolete as an error, so any reference to these five modes fails to compile.
 */
namespace PLMPerformanceAnalytics
{
    [System.Obsolete("DO NOT USE", true)]
    public enum ServiceConnectionMode
    {
        Standalone,
        NamedPipe,
        TcpIp,
        Local,
        Remote
    }
}
