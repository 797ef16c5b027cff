-- Deletes the measured data of one metric serie (MetricsRepository.DeleteAllOf): metrics, ping results,
-- metric steps and aggregations.
CREATE OR ALTER PROCEDURE [Data].[DeleteMetrics]
    @metricSerieId UNIQUEIDENTIFIER
AS
BEGIN
    DELETE FROM [Data].[PingResults] WHERE [MetricSerieId] = @metricSerieId;
    DELETE FROM [Data].[MetricSteps] WHERE [MetricSerieId] = @metricSerieId;
    DELETE FROM [Data].[AggregatedMetrics] WHERE [MetricSerieId] = @metricSerieId;
    DELETE FROM [Data].[Metrics] WHERE [MetricSerieId] = @metricSerieId;
END
