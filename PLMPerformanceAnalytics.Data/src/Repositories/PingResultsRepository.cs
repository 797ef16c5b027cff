/*
 * Loads ping results for a set of metric keys and stores single ping results. Route text is kept
 * in a separate NetworkRoutes table, keyed by an 8-byte XxHash64 of the route, while ping results
 * carry only that hash. GetPingResults and Store resolve hashes through an in-memory route cache
 * that every call on the instance shares, and go to the database only on a miss. Route lookups and
 * inserts fill that cache, so later calls skip the database for routes already seen. Each public
 * method either awaits its database calls or blocks on them, depending on whether the access
 * options ask for async execution.
 */
using Valsalor.Library.Database.BulkImport;
using Nito.AsyncEx.Synchronous;
using PLMPerformanceAnalytics.Model.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PLMPerformanceAnalytics.Data.Repositories;

public class PingResultsRepository
{
    private readonly IDatabaseAccess        databaseAccess;
    private readonly Context                context;
    /// <summary>
    /// Maps the 8-byte route hash, read as a ulong, to its route text. Entries are only added,
    /// never replaced or removed, so the first text stored for a hash stays for the life of the
    /// instance.
    /// </summary>
    private readonly ConcurrentDictionary<ulong, string> routeCache = new ConcurrentDictionary<ulong, string>();

    internal PingResultsRepository(IDatabaseAccess databaseAccess, Context context)
    {
        this.databaseAccess = databaseAccess;
        this.context = context;
    }

    /// <summary>
    /// Returns the ping results matching the given metrics, plus one pair per metric key whose ping
    /// result is null when no row was found. Example: three metrics of which two have rows give a
    /// two-item first collection and a three-item second one.
    /// </summary>
    public async Task<(ICollection<PingResult> PingResults, ICollection<(Metric Metric, PingResult PingResult)> ResultsByMeasure)> GetPingResults(IEnumerable<Metric> metrics, Boolean includeRoutes = true, 
                                                                                                                                                  DatabaseAccessOptions? databaseAccessOptions = default, CancellationToken cancellationToken = default)
    {
        using Context queryContext = Session.GetContext();
        // Keying by (Guid, long) feeds the temp table and lets the final pairing look results up
        // by the same key.
        FrozenDictionary<(Guid, long), Metric> keyedMetrics = metrics.ToFrozenDictionary(x => x.Key);
        // Both key columns form the temp table's primary key.
        ObjectDataReader<Metric> keysReader = new(keyedMetrics.Values, [
                                                                    new ObjectFieldDefinition<Metric>(x => x.MetricSerieId, null, true) { IsPrimaryKey = true, IsNullable = false },
                                                                    new ObjectFieldDefinition<Metric>(x => x.MeasureTimestampId, null, true) { IsPrimaryKey = true }
                                                                 ]);
        SqlBulkDataImporter<Metric> keysImporter = new(queryContext.SqlConnection, keysReader, "#MetricKeys");

        // Creates #MetricKeys and bulk copies the keys into it, so the select filters with EXISTS
        // against the table instead of a long parameter list.
        await keysImporter.CreateDestinationTableAsync(null, cancellationToken);
        await keysImporter.BulkCopyAsync(null, cancellationToken);

        EntityMappingInfo pingResultsMapping = EntityMappingInfo.GetFor(typeof(PingResult));
        String            selectPingResultsSql = $"SELECT {pingResultsMapping.GetSelectColumnNames("PR")}\r\n" +
                                                  $"FROM {pingResultsMapping.SchemaTableName} PR\r\n" +
                                                  $"WHERE EXISTS (SELECT 1 FROM #MetricKeys K WHERE K.MetricSerieId = PR.MetricSerieId AND K.MeasureTimestampId = PR.MeasureTimestampId)";
        // WaitAndUnwrapException blocks the calling thread and rethrows the original exception
        // rather than an AggregateException.
        ICollection<PingResult> pingResults = databaseAccessOptions.SpecifiesAsyncExecutionMode()
                                                 ? await queryContext.Database.Query<PingResult>(selectPingResultsSql, databaseAccessOptions: databaseAccessOptions)
                                                 : queryContext.Database.Query<PingResult>(selectPingResultsSql, databaseAccessOptions: databaseAccessOptions).WaitAndUnwrapException(cancellationToken);

        cancellationToken.ThrowIfCancellationRequested();

        // Route text is not stored on ping result rows, so this fills Route in place from the
        // cache or from the NetworkRoutes table.
        if (includeRoutes)
        {
            if (databaseAccessOptions.SpecifiesAsyncExecutionMode())
                await AddRoutes(pingResults, databaseAccessOptions);
            else
                AddRoutes(pingResults, databaseAccessOptions).WaitAndUnwrapException(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();
        }

        // The temp table is dropped explicitly once the reads are done and before the results are
        // paired.
        await keysImporter.DropDestinationTableAsync(null, cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();

        FrozenDictionary<(Guid, long), PingResult> keyedPingResults = pingResults.ToFrozenDictionary(x => x.Key);
        // GetValueOrDefault yields null for a metric without a ping result, so each metric key
        // appears exactly once in this list.
        List<(Metric Metric, PingResult PingResult)> pingResultByMetric = keyedMetrics.Select(kvp => (Metric: kvp.Value, PingResult: keyedPingResults.GetValueOrDefault(kvp.Key))).ToList();

        return (pingResults, pingResultByMetric);
    }

    /// <summary>
    /// Hashes the route, inserts or updates the ping result, then makes sure the route text exists
    /// in NetworkRoutes. Any failure, including an affected count other than one, is rethrown as a
    /// DataException carrying the entity text and the inner message.
    /// </summary>
    public async Task Store(PingResult pingResult, DatabaseAccessOptions? databaseAccessOptions = default)
    {
        try
        {
            // A null or empty Route gives a null hash.
            pingResult.RouteHash = CalculateRouteHash(pingResult.Route);

            // On a cache hit, the cached string instance for the same route replaces the given
            // one, so equal routes share one string in memory.
            if (TryGetRouteFromCache(pingResult.RouteHash, out String? route))
            {
                pingResult.Route = route;
            }

            Int32 affectedCount = databaseAccessOptions.SpecifiesAsyncExecutionMode()
                                     ? await databaseAccess.InsertOrUpdate(pingResult, databaseAccessOptions)
                                     : databaseAccess.InsertOrUpdate(pingResult, databaseAccessOptions).WaitAndUnwrapException();

            if (affectedCount != 1)
            {
                throw new Exception("No records were affected on the database.");
            }

            // The route row is written only after the ping result write succeeded; the SQL skips
            // the insert if the hash already exists.
            if (pingResult.HasRoute)
            {
                NetworkRoute networkRoute = new(pingResult.RouteHash, pingResult.Route!);

                if (databaseAccessOptions.SpecifiesAsyncExecutionMode())
                    await StoreAndCacheRouteIfMissing(networkRoute, databaseAccessOptions);
                else
                    StoreAndCacheRouteIfMissing(networkRoute, databaseAccessOptions).WaitAndUnwrapException();
            }
        }
        catch (Exception ex)
        {
            throw new DataException($"Failed to store the entity {pingResult}. {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Sets Route on each ping result from its RouteHash. Cached hashes are resolved directly, and
    /// the rest are grouped by cache key so that one IN query fetches every missing route. Results
    /// whose hash is null or not 8 bytes long are left unchanged.
    /// </summary>
    private async Task AddRoutes(ICollection<PingResult> pingResults, DatabaseAccessOptions? databaseAccessOptions = default)
    {
        // Holds one entry per uncached hash, keeping the original byte array for the query
        // parameter and the list of results that need that route.
        Dictionary<ulong, (Byte[] HashKey, List<PingResult> PingResults)> missingCache = new Dictionary<ulong, (Byte[], List<PingResult>)>();

        foreach (PingResult pingResult in pingResults)
        {
            if (this.TryGetRouteCacheKey(pingResult.RouteHash, out ulong cacheKey))
            {
                if (routeCache.TryGetValue(cacheKey, out String? route))
                {
                    pingResult.Route = route;
                }
                else
                {
                    if (!missingCache.TryGetValue(cacheKey, out (Byte[] HashKey, List<PingResult> PingResults) namedCache))
                    {
                        // The tuple holds a reference to the list, so adding to
                        // namedCache.PingResults below also updates the entry stored in the
                        // dictionary.
                        namedCache = (pingResult.RouteHash, new List<PingResult>());
                        missingCache.Add(cacheKey, namedCache);
                    }

                    namedCache.PingResults.Add(pingResult);
                }
            }
        }

        var missingRoutesParameters = new
        {
            HashKeys = missingCache.Values.Select(x => x.HashKey).ToList()
        };
        
        const String selectRoutesSql = "SELECT HashKey, Route\r\nFROM Data.NetworkRoutes\r\nWHERE HashKey IN @HashKeys";
        ICollection<NetworkRoute> routesInDatabase = databaseAccessOptions.SpecifiesAsyncExecutionMode() 
                                                        ? await databaseAccess.Query<NetworkRoute>(selectRoutesSql, missingRoutesParameters, databaseAccessOptions) 
                                                        : databaseAccess.Query<NetworkRoute>(selectRoutesSql, missingRoutesParameters, databaseAccessOptions).WaitAndUnwrapException();

        foreach (NetworkRoute route in routesInDatabase)
        {
            // Converts the hash back to the same ulong key that was used when grouping.
            ulong cacheKey = BitConverter.ToUInt64(route.HashKey);
            // GetOrAdd keeps any text already cached for this hash and returns that stored
            // instance.
            String cachedRoute = routeCache.GetOrAdd(cacheKey, (_, a) => a, route.Route)!;

            if (missingCache.TryGetValue(cacheKey, out (Byte[] HashKey, List<PingResult> PingResults) pingResultCache))
            {
                foreach (PingResult pingResult in pingResultCache.PingResults)
                {
                    pingResult.Route = cachedRoute;
                }
            }
        }
    }

    /// <summary>
    /// Returns null for a null or empty route. Otherwise it returns the cached route, then the
    /// database row, then a freshly inserted one, checked in that order.
    /// </summary>
    public async Task<NetworkRoute?> GetOrAddNetworkRoute(String? route, DatabaseAccessOptions? databaseAccessOptions = default)
    {            
        Byte[]? routeHash = this.CalculateRouteHash(route);

        if (routeHash is null)
        {
            return default;
        }

        if (TryGetRouteFromCache(routeHash, out String? cachedRoute))
        {
            return new NetworkRoute(routeHash, cachedRoute);
        }

        var routeHashKeyParameter = new { HashKey = routeHash };

        const String selectRouteSql = "SELECT HashKey, Route\r\nFROM Data.NetworkRoutes\r\nWHERE HashKey = @HashKey";
        ICollection<NetworkRoute> existingRoutes = databaseAccessOptions.SpecifiesAsyncExecutionMode()
                                                      ? await databaseAccess.Query<NetworkRoute>(selectRouteSql, routeHashKeyParameter, databaseAccessOptions)
                                                      : databaseAccess.Query<NetworkRoute>(selectRouteSql, routeHashKeyParameter, databaseAccessOptions).WaitAndUnwrapException();
        NetworkRoute? existingRoute = existingRoutes.FirstOrDefault();

        // A row found in the database is returned as read and is not added to the cache here.
        if (existingRoute is not null) 
        {
            return existingRoute;
        }

        NetworkRoute networkRoute = new NetworkRoute(routeHash, route!);

        if (databaseAccessOptions.SpecifiesAsyncExecutionMode())
            await this.StoreAndCacheRouteIfMissing(networkRoute, databaseAccessOptions);
        else 
            this.StoreAndCacheRouteIfMissing(networkRoute, databaseAccessOptions).WaitAndUnwrapException();
        
        return networkRoute;
    }

    private async Task StoreAndCacheRouteIfMissing(NetworkRoute networkRoute, DatabaseAccessOptions? databaseAccessOptions = default)
    {
        var storeRouteIfMissingParameters = new
        {
            hashKey = networkRoute.HashKey,
            route = networkRoute.Route
        };

        // The IF NOT EXISTS guard leaves an existing row and its route text unchanged, so calling
        // this for a known hash changes nothing in the table.
        const String storeRouteIfMissingSql = "IF NOT EXISTS (SELECT 1 FROM Data.NetworkRoutes WHERE HashKey=@hashKey)\r\nINSERT INTO Data.NetworkRoutes(HashKey, Route) VALUES (@hashKey, @route)";

        if (databaseAccessOptions.SpecifiesAsyncExecutionMode())
            _ = await databaseAccess.Execute(storeRouteIfMissingSql, storeRouteIfMissingParameters, databaseAccessOptions);
        else 
            databaseAccess.Execute(storeRouteIfMissingSql, storeRouteIfMissingParameters, databaseAccessOptions).WaitAndUnwrapException();

        // The route is cached only after the execute completes, so a failed insert leaves the
        // cache untouched.
        UpdateRouteInCache(networkRoute.HashKey, networkRoute.Route);
    }

    private Byte[]? CalculateRouteHash(String? route)
    {
        if (String.IsNullOrEmpty(route))
        {
            return default;
        }

        // XxHash64 gives an 8-byte hash of the UTF-8 bytes, which is the length
        // TryGetRouteCacheKey requires.
        return System.IO.Hashing.XxHash64.Hash(Encoding.UTF8.GetBytes(route));
    }

    /// <summary>
    /// Turns an 8-byte hash into the ulong cache key using the machine's byte order. A null hash or
    /// any other length gives false with a key of zero.
    /// </summary>
    private Boolean TryGetRouteCacheKey([NotNullWhen(true)] Byte[]? routeHash, out ulong cacheKey)
    {
        if (routeHash?.Length != 8)
        {
            cacheKey = 0;
            return false;
        }

        cacheKey = BitConverter.ToUInt64(routeHash);

        return true;
    }

    private Boolean TryGetRouteFromCache(Byte[]? routeHash, [NotNullWhen(true)] out String? route)
    {
        // When no key can be made, the assignment sets route to null and the comparison yields
        // false.
        return TryGetRouteCacheKey(routeHash, out ulong cacheKey)
                 ? routeCache.TryGetValue(cacheKey, out route)
                 : (route = default) != null;
    }

    private void UpdateRouteInCache(Byte[] routeHash, String route)
    {
        if (!TryGetRouteCacheKey(routeHash, out ulong cacheKey))
            return;

        // TryAdd keeps the first text stored for a hash.
        routeCache.TryAdd(cacheKey, route);
    }

    /// <summary>
    /// Row shape of Data.NetworkRoutes, as read by the route queries and written by
    /// StoreAndCacheRouteIfMissing.
    /// </summary>
    public class NetworkRoute
    {
        public NetworkRoute(Byte[] hashKey, String route)
        {
            this.HashKey = hashKey;
            this.Route = route;
        }

        /// <summary>
        /// At most 8 bytes, matching the XxHash64 output.
        /// </summary>
        [Required]
        [MaxLength(8)]
        public Byte[]       HashKey         { get; }

        [Required]
        public String       Route           { get; }
    }
}
