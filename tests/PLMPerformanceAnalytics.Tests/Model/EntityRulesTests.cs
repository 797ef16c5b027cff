/*
 * Tests of MetricSerie's entity rules: how edits move the data status generation and state, how
 * the job password is kept encrypted, and how serialized properties come back into a serie built
 * by the loading constructor.
 */
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.EntityDataStatus;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Tests.Model;

public class EntityRulesTests
{
    /// <summary>
    /// Builds a serie through the full constructor, as a load would; the rollback assertion shows
    /// it starts Unchanged at generation 7.
    /// </summary>
    private static MetricSerie LoadedSerie(string serializedProperties = "") =>
        new(7, null, null, "PERF", true, null, null, null, serializedProperties, "serie", "", Guid.NewGuid());

    [Fact]
    public void EditsRaiseTheGenerationOnceUntilTheEntityIsStoredAndRollbackRestoresIt()
    {
        var metricSerie = LoadedSerie();
        var status = ((IDataStatusEntity)metricSerie).GetDataStatus();
        // The recovery captures the status before any edit, so RollbackStatus later returns to
        // generation 7 and Unchanged.
        var recovery = new EntityDataStatusRecovery(metricSerie);

        // Two edits in a row raise the generation only once: 7 becomes 8, not 9.
        metricSerie.DisplayName = "renamed";
        metricSerie.Notes = "note";
        Assert.Equal((8L, EntityStatus.Dirty), (status.Generation, status.EntityStatus));

        // After SetToUnchanged the next edit raises it again, from 8 to 9.
        status.SetToUnchanged();
        metricSerie.Color = "Red";
        Assert.Equal((9L, EntityStatus.Dirty), (status.Generation, status.EntityStatus));

        recovery.RollbackStatus();
        Assert.Equal((7L, EntityStatus.Unchanged), (status.Generation, status.EntityStatus));

        // An edit leaves a new entity new and a deleted one deleted.
        var newSerie = new MetricSerie(Guid.NewGuid());
        newSerie.DisplayName = "new";
        Assert.Equal(EntityStatus.New, ((IDataStatusEntity)newSerie).GetDataStatus().EntityStatus);
        // This reuses the loaded serie's status; an edit after SetToDeleted keeps it Deleted.
        status.SetToDeleted();
        metricSerie.Notes = "after delete";
        Assert.Equal(EntityStatus.Deleted, status.EntityStatus);
    }

    [Fact]
    public void JobPasswordIsStoredEncryptedOnceAndEmptyStaysEmpty()
    {
        var metricSerie = new MetricSerie(Guid.NewGuid()) { MeasurementJobPasswordEncrypted = "secret" };

        var stored = metricSerie.MeasurementJobPasswordEncrypted;
        Assert.True(JF_Encryption.IsEncrypted(stored));
        Assert.Equal("secret", JF_Encryption.DecryptIfEncrypted(stored));

        // Assigning a value that is already encrypted keeps it as is, with no second encryption.
        metricSerie.MeasurementJobPasswordEncrypted = stored;
        Assert.Equal(stored, metricSerie.MeasurementJobPasswordEncrypted);

        // An empty password is not encrypted and reads back empty.
        metricSerie.MeasurementJobPasswordEncrypted = "";
        Assert.Equal("", metricSerie.MeasurementJobPasswordEncrypted);
    }

    [Fact]
    public void SerializedPropertiesRoundTripIntoALoadedSerie()
    {
        var related = Guid.NewGuid();
        var original = new MetricSerie(Guid.NewGuid())
        {
            Color = "Red",
            KeyPerformanceIndex_WRN = 2.5f,
            MeasurementExecutionMode = MeasurementExecutionMode.Demo,
            MeasurementJobSchedule = "[TRW=20] [WD=1-7 TS=00:00-00:00]",
            MeasurementJobUsername = "measure",
            MeasurementJobPasswordEncrypted = "secret",
            RelatedToMetricSerieId = related,
        };

        // The serialized form goes through the loading constructor, so the values come back by
        // parsing rather than by assignment.
        var loaded = LoadedSerie(original.SerializedProperties);

        // KeyPerformanceIndex_ERR was never set on the original and comes back null.
        Assert.Equal(("Red", 2.5f, (float?)null), (loaded.Color, loaded.KeyPerformanceIndex_WRN, loaded.KeyPerformanceIndex_ERR));
        Assert.Equal(MeasurementExecutionMode.Demo, loaded.MeasurementExecutionMode);
        Assert.Equal(original.MeasurementJobSchedule, loaded.MeasurementJobSchedule);
        Assert.Equal(original.MeasurementJobPasswordEncrypted, loaded.MeasurementJobPasswordEncrypted);
        Assert.Equal(related, loaded.RelatedToMetricSerieId);
        Assert.Equal(EntityStatus.Unchanged, ((IDataStatusEntity)loaded).GetDataStatus().EntityStatus);

        // A mode name that the parser does not know falls back to RealMeasurement.
        var unknownMode = original.SerializedProperties.Replace(">Demo<", ">Debug<");
        Assert.Equal(MeasurementExecutionMode.RealMeasurement, LoadedSerie(unknownMode).MeasurementExecutionMode);
    }
}
