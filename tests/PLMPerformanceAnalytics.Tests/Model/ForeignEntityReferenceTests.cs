using System.ComponentModel;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.EntityDataStatus;

namespace PLMPerformanceAnalytics.Tests.Model;

public class ForeignEntityReferenceTests
{
    private static List<string?> RecordPropertyChanges(INotifyPropertyChanged owner)
    {
        var names = new List<string?>();
        owner.PropertyChanged += (_, e) => names.Add(e.PropertyName);
        return names;
    }

    [Fact]
    public void SettingTheEntityTakesOverItsIdAndRaisesBothNames()
    {
        var metricSerie = new MetricSerie(Guid.NewGuid());
        var profile = new MeasurementProfile(Guid.NewGuid());
        var changes = RecordPropertyChanges(metricSerie);

        metricSerie.MeasurementProfile = profile;

        Assert.Equal(profile.Id, metricSerie.MeasurementProfileId);
        Assert.Equal(new[] { nameof(MetricSerie.MeasurementProfile), nameof(MetricSerie.MeasurementProfileId) }, changes);
    }

    [Fact]
    public void SettingAnotherIdDropsTheEntityAndRaisesBothNames()
    {
        var metricSerie = new MetricSerie(Guid.NewGuid()) { SiteDefinition = new SiteDefinition(Guid.NewGuid()) };
        var changes = RecordPropertyChanges(metricSerie);
        var otherId = Guid.NewGuid();

        metricSerie.SiteDefinitionId = otherId;

        Assert.Null(metricSerie.SiteDefinition);
        Assert.Equal(otherId, metricSerie.SiteDefinitionId);
        Assert.Equal(new[] { nameof(MetricSerie.SiteDefinitionId), nameof(MetricSerie.SiteDefinition) }, changes);
    }

    [Fact]
    public void SettingTheIdOfTheHeldEntityKeepsIt()
    {
        var jobClient = new JobClient(Guid.NewGuid());
        var metricSerie = new MetricSerie(Guid.NewGuid()) { MeasureByJobClient = jobClient };

        // The import gives a nested entity its id from the JSON, then the reference the same id.
        var jsonId = Guid.NewGuid();
        jobClient.SetId(jsonId);
        metricSerie.MeasureByJobClientId = jsonId;

        Assert.Same(jobClient, metricSerie.MeasureByJobClient);
    }

    [Fact]
    public void AttachingTheLoadedEntityOfTheStoredIdLeavesALoadedSerieUnchanged()
    {
        var definition = new MeasurementDefinition(Guid.NewGuid());
        var metricSerie = new MetricSerie(3, null, null, "PERF", true, null, definition.Id, null, "", "serie", "", Guid.NewGuid());
        IDataStatusEntity status = metricSerie;

        metricSerie.MeasurementDefinition = definition;
        Assert.Equal(EntityStatus.Unchanged, status.GetDataStatus().EntityStatus);

        metricSerie.MeasurementDefinition = null;
        Assert.Null(metricSerie.MeasurementDefinitionId);
        Assert.Equal(EntityStatus.Dirty, status.GetDataStatus().EntityStatus);
        Assert.Equal(4, metricSerie.Generation);
    }
}
