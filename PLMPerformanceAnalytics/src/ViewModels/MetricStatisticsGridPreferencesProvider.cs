/*
 * Lazily loads the metric statistics grid preferences from the session's settings store and caches
 * them in a static field read by the singleton. If the connection test or the load throws, a new
 * default instance is cached instead. NotifyReloadInstance drops the cache and raises
 * PropertyChanged for Instance, so the next read loads the preferences again.
 */
using System.ComponentModel;

using Catel.MVVM;

using PLMPerformanceAnalytics.Data;

namespace PLMPerformanceAnalytics.ViewModels;

public class MetricStatisticsGridPreferencesProvider : INotifyPropertyChanged
{
    #region Singleton

    private static MetricStatisticsGridPreferencesProvider? singleton;

    public static MetricStatisticsGridPreferencesProvider Get =>
        singleton ??= new MetricStatisticsGridPreferencesProvider();

    #endregion

    #region Properties

    private static MetricStatisticsGridPreferences? instance;

    public MetricStatisticsGridPreferences Instance
    {
        get
        {
            if (instance is not null)
            {
                return instance;
            }

            using var context = Session.GetContext();

            try
            {
                context.TryDatabaseConnection();
                // .Result blocks until the settings task finishes, and a failure it raises is
                // handled by the catch below.
                instance = context.Settings.Get<MetricStatisticsGridPreferences>(SettingsOptions.Synchronously())
                    .Result;
                return instance;
            }
            catch (Exception)
            {
                instance = new MetricStatisticsGridPreferences();
                return instance;
            }
        }
    }

    #endregion

    #region Methods

    public void NotifyReloadInstance()
    {
        instance = null;
        PropertyChanged?.Invoke(this, new(nameof(Instance)));
    }

    #endregion

    #region Event Handlers

    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion
}
