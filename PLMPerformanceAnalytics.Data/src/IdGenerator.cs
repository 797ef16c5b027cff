/*
 * Forwards sequential GUID creation to the Model layer's IdGenerator.
 */
using PLMPerformanceAnalytics.Model;

namespace PLMPerformanceAnalytics.Data
{
    public static class IdGenerator
    {
        public static Guid NewSequentialId() => Model.IdGenerator.NewSequentialId();
    }
}
