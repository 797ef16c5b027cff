/*
 * Holds the database schema version this code requires, fixed at 8.
 */
namespace PLMPerformanceAnalytics.Data;

public static class DatabaseSchemaInformation
{
    public const int RequiredVersion = 8;
}
