/*
 * Checks that a MetricSerie keeps its foreign-entity reference and the matching id property in
 * step. In the first test, giving the held JobClient a new id and then setting the reference id to
 * that same value keeps the same object. In the second, attaching the loaded entity whose id is
 * already stored changes nothing, while clearing it also clears the id, marks the serie dirty and
 * raises its generation.
 */
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.EntityDataStatus;

namespace PLMPerformanceAnalytics.Tests.Model;

public class ForeignEntityReferenceTests
{
    [Fact]
    public void SettingTheIdOfTheHeldEntityKeepsIt()
    {
        var jobClient = new JobClient(Guid.NewGuid());
        var metricSerie = new MetricSerie(Guid.NewGuid()) { MeasureByJobClient = jobClient };

        // The import gives a nested entity its id from the JSON, then the reference the same id.
        var jsonId = Guid.NewGuid();
        jobClient.SetId(jsonId);
        metricSerie.MeasureByJobClientId = jsonId;

        // Same, not Equal: once the id matches the held entity's own id, the reference must still
        // be that object and not be dropped or replaced.
        Assert.Same(jobClient, metricSerie.MeasureByJobClient);
    }

    [Fact]
    public void AttachingTheLoadedEntityOfTheStoredIdLeavesALoadedSerieUnchanged()
    {
        var definition = new MeasurementDefinition(Guid.NewGuid());
        // The serie is built as if loaded from storage, with definition.Id already stored as its
        // measurement definition id.
        var metricSerie = new MetricSerie(3, null, null, "PERF", true, null, definition.Id, null, "", "serie", "", Guid.NewGuid());
        IDataStatusEntity status = metricSerie;

        metricSerie.MeasurementDefinition = definition;
        Assert.Equal(EntityStatus.Unchanged, status.GetDataStatus().EntityStatus);

        metricSerie.MeasurementDefinition = null;
        Assert.Null(metricSerie.MeasurementDefinitionId);
        Assert.Equal(EntityStatus.Dirty, status.GetDataStatus().EntityStatus);
        // Clearing the reference counts as one change, so the generation of 3 given to the
        // constructor is now 4.
        Assert.Equal(4, metricSerie.Generation);
    }
}
