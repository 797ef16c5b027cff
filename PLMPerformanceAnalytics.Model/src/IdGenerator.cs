namespace PLMPerformanceAnalytics.Model;

/// <summary>
/// Creates Guids that SQL Server sorts in creation order, so new rows append to a clustered
/// uniqueidentifier key instead of splitting pages.
/// </summary>
public static class IdGenerator
{
    private static long lastSequence;

    /// <summary>
    /// SQL Server compares a uniqueidentifier by its last six bytes first, so they carry a
    /// sequence: the current UTC milliseconds, raised by one whenever the clock has not moved on.
    /// The first ten bytes stay random.
    /// </summary>
    public static Guid NewSequentialId()
    {
        long sequence;
        long previous;
        do
        {
            previous = Interlocked.Read(ref lastSequence);
            sequence = Math.Max(DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond, previous + 1);
        } while (Interlocked.CompareExchange(ref lastSequence, sequence, previous) != previous);

        var bytes = Guid.NewGuid().ToByteArray();
        for (var i = 0; i < 6; i++)
            bytes[15 - i] = (byte)(sequence >> (8 * i));
        return new Guid(bytes);
    }
}
