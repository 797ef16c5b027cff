using System.Windows;
using Catel.Collections;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.MVVM.Converters;
using Grpc.Core;
using Valsalor.Library.Extensions.Core;
using Valsalor.Library.Infrastructure.Services.ClusterBrain;
using Valsalor.PlmPerformanceAnalyticsService;
using Valsalor.PlmPerformanceAnalyticsService.Pro4200.ServiceOp.Shared;
using PLMPerformanceAnalytics.Behaviors;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Extensions;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.BackgroundJobs;
using PLMPerformanceAnalytics.Model.CTP;
using PLMPerformanceAnalytics.Model.CTP.Comparisons;
using PLMPerformanceAnalytics.Model.CTP.FinalAssessments;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Configuration.ScoringModel;
using PLMPerformanceAnalytics.Model.Configuration.TransformationFormula;
using PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels;
using PLMPerformanceAnalytics.ViewModels.CTPViewModels.Comparisons;
using PLMPerformanceAnalytics.ViewModels.CTPViewModels.FinalAssessments;
using PLMPerformanceAnalytics.ViewModels.CTPViewModels.FinalAssessments.ScenarioFilterProxies.CompareOptions;
using PLMPerformanceAnalytics.ViewModels.CTPViewModels.FinalAssessments.ScenarioFilterProxies.Filters;
using PLMPerformanceAnalytics.ViewModels.CTPViewModels.FinalAssessments.ScenarioFilterProxies.MetricSeriesOptions;
using PLMPerformanceAnalytics.ViewModels.CTPViewModels.FinalAssessments.ScenarioFilterProxies.ScenarioFilters;
using PLMPerformanceAnalytics.Views.CTP.FinalAssessments.ScenarioFilters;
using Group = PLMPerformanceAnalytics.ViewModels.Configuration.Group;

namespace PLMPerformanceAnalytics.ViewModels;

/// <summary>
/// This is a non-generic subclass that fixes the behavior's type argument to ContentViewModel. XAML
/// markup cannot create a closed generic type directly, so it can reference this type instead. It
/// needs no members of its own.
/// </summary>
public class ContentViewModelDataContextProxy : DataContextProxyBehavior<ContentViewModel>
{
}
