namespace Valsalor.Library.Infrastructure.Logging
{
    /// <summary>
    /// Initializes the <see cref="Valsalor.Library.Infrastructure.Logging"/> module.
    /// </summary>
    /// <code>
    /// Sets <see cref="LogManager.DefaultLoggerFactory"/> to a factory returning
    /// <see cref="NLogLogger"/> objects (NLog based library logger).
    /// </code>
    public static class ModuleInitializer
    {
        /// <summary>
        /// Initializes the module.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Initialize()
        {
            // Loggers created through LogManager after this call are NLog based; ones created
            // before it keep their old factory.
            LogManager.DefaultLoggerFactory = name => new NLogLogger(name);
        }
    }
}
