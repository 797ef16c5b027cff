/*
 * Lists the two ways of authenticating against the SQL database.
 */
namespace PLMPerformanceAnalytics.Data;

public enum DatabaseAuthenticationMethod
{
    WindowsAuthentication,
    SqlServerAuthentication
}
