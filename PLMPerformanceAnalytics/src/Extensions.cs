/*
 * Builds a sorted ListCollectionView over a cache's entity collection for data binding, and
 * chooses the sort keys from the cache's entity type.
 */
using System.ComponentModel;
using System.Windows.Data;
using Valsalor.Library.Extensions.Core;
using static PLMPerformanceAnalytics.Data.All;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;

namespace PLMPerformanceAnalytics
{

    public static class Extensions
    {

        public static ICollectionView AsSortedCollectionView(this IAllCache allCache)
        {
            var collectionView = new ListCollectionView(allCache.EntitiesCollection);
            // Sort descriptions apply in the order they are added. A MetricSerie type that is also
            // a DisplayNameEntity is therefore ordered by PrimarySortOrder first, with DisplayName
            // breaking ties.
            if (allCache.EntityType == typeof(MetricSerie))
                collectionView.SortDescriptions.Add(new SortDescription(nameof(MetricSerie.PrimarySortOrder), ListSortDirection.Ascending));
            if (allCache.EntityType.IsImplementationOf<DisplayNameEntity>())
                collectionView.SortDescriptions.Add(new SortDescription(nameof(DisplayNameEntity.DisplayName), ListSortDirection.Ascending));
            return collectionView;
        }
    }
}
