/*
 * Records one step's result value and links it to a MetricSerie and a MetricSerieStep through
 * ForeignEntityReference holders. A reference is created either from entity objects or from bare
 * ids. The Id properties and the navigation properties read and write the same holder, and the
 * navigation properties are marked [DoesNotAffectEntityDataStatus].
 */
using PLMPerformanceAnalytics.Model.EntityDataStatus;
using PLMPerformanceAnalytics.Model.Configuration;

namespace PLMPerformanceAnalytics.Model.Data;

[Table("MetricSteps", Schema = "Data")]
public class MetricStep : Entity
{
    public MetricStep(Guid id, MetricSerie? metricSerie, MetricSerieStep? metricSerieStep, float stepResultValue) : base(id)
    {
        metricSerieReference = new ForeignEntityReference<MetricSerie>(metricSerie, true);
        metricSerieStepReference = new ForeignEntityReference<MetricSerieStep>(metricSerieStep, true);
        StepResultValue = stepResultValue;
    }

    /// <summary>
    /// Built from ids alone. The Entity properties then depend on what the reference holder
    /// resolves.
    /// </summary>
    public MetricStep(Guid metricSerieId, Guid metricSerieStepId, float stepResultValue, Guid id) : base(id)
    {
        metricSerieReference = new ForeignEntityReference<MetricSerie>(metricSerieId, true);
        metricSerieStepReference = new ForeignEntityReference<MetricSerieStep>(metricSerieStepId, true);
        StepResultValue = stepResultValue;
    }

    private readonly ForeignEntityReference<MetricSerie> metricSerieReference;

    public Guid? MetricSerieId
    {
        get => metricSerieReference.Id;
        // The series id can be set only inside the class. The step id below has a public setter.
        private set => metricSerieReference.Id = value;
    }

    [NotMapped]
    [DoesNotAffectEntityDataStatus]
    public MetricSerie? MetricSerie
    {
        get => metricSerieReference.Entity;
        set => metricSerieReference.Entity = value;
    }

    private readonly ForeignEntityReference<MetricSerieStep> metricSerieStepReference;

    public Guid? MetricSerieStepId
    {
        get => metricSerieStepReference.Id;
        set => metricSerieStepReference.Id = value;
    }

    [NotMapped]
    [DoesNotAffectEntityDataStatus]
    public MetricSerieStep? MetricSerieStep
    {
        get => metricSerieStepReference.Entity;
        set => metricSerieStepReference.Entity = value;
    }

    /// <summary>
    /// Get-only, so the value is fixed by the constructor.
    /// </summary>
    public float StepResultValue { get; }
}
