using System.Data;

namespace PLMPerformanceAnalytics.Data
{
    /// <summary>
    /// Provides data to the methods of <see cref="IDatabaseAccess"/>
    /// </summary>
    public class DatabaseAccessOptions
    {
        /// <summary>
        /// This is one shared instance, created on first use. Because Transaction is settable and
        /// With mutates, a transaction set on Default is seen by every caller that omits options.
        /// </summary>
        private static DatabaseAccessOptions defaultOptions;
        
        /// <summary>
        /// Gets a value indicating the execution mode to use.
        /// </summary>
        public ExecutionMode ExecutionMode { get; }

        /// <summary>
        /// Gets or sets an explicit transaction.
        /// </summary>
        public IDbTransaction Transaction { get; set; }

        public bool KeepEntityDataStatusOnDelete { get; set; } = false;

        public bool KeepEntityInCacheOnDelete { get; set; } = false;
        
        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="executionMode"></param>
        public DatabaseAccessOptions(IDbTransaction transaction, ExecutionMode executionMode)
        {
            this.Transaction = transaction;
            this.ExecutionMode = executionMode;
        }

        public static DatabaseAccessOptions Default => defaultOptions ??= new DatabaseAccessOptions(null, ExecutionMode.Async);

        public static DatabaseAccessOptions Async()
        {
            return new DatabaseAccessOptions(null, ExecutionMode.Async);
        }

        public static DatabaseAccessOptions Synchronously()
        {
            return new DatabaseAccessOptions(null, ExecutionMode.Synchronously);
        }

        /// <summary>
        /// This changes this instance and returns it for chaining. Calling it on Async() or
        /// Synchronously() results keeps the transaction off the shared Default.
        /// </summary>
        public DatabaseAccessOptions With(IDbTransaction transaction)
        {
            this.Transaction = transaction;
            return this;
        }


        /// <summary>
        /// Allows to use the enum members <see cref="ExecutionMode.Async"/> or <see cref="ExecutionMode.Synchronously"/> in the parameters of methods in the
        /// relevance of using <see cref="IDatabaseAccess"/>.
        /// </summary>
        /// <param name="executionMode"></param>
        public static implicit operator DatabaseAccessOptions(ExecutionMode executionMode)
        {
            // Each conversion creates a new instance with no transaction, so passing an
            // ExecutionMode value directly never carries a transaction.
            return new DatabaseAccessOptions(null, executionMode);
        }
    }
}
