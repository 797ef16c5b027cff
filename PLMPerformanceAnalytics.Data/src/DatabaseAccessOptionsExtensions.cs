namespace PLMPerformanceAnalytics.Data
{
    /// <summary>
    /// Provides extension methods to the execution parameters class.
    /// </summary>
    public static class DatabaseAccessOptionsExtensions
    {
        /// <summary>
        /// Returns a Boolean value indicating whether the execution parameters specifies the asynchronous pattern
        /// </summary>
        /// <param name="databaseAccessOptions"></param>
        /// <returns></returns>
        public static bool SpecifiesAsyncExecutionMode(this DatabaseAccessOptions databaseAccessOptions)
        {
            // Null means Default, which is Async, so omitting the options runs the asynchronous
            // path.
            return (databaseAccessOptions ?? DatabaseAccessOptions.Default).ExecutionMode == ExecutionMode.Async;
        }
        
        /// <summary>
        /// Returns a Boolean value indicating whether the execution parameters specifies the synchronous pattern
        /// </summary>
        /// <param name="databaseAccessOptions"></param>
        /// <returns></returns>
        public static bool SpecifiesSynchronousExecutionMode(this DatabaseAccessOptions databaseAccessOptions)
        {
            // For null this returns false, because the fallback Default is Async.
            return (databaseAccessOptions ?? DatabaseAccessOptions.Default).ExecutionMode ==
                ExecutionMode.Synchronously;
        }
    }
}
