/*
 * Sets ContentViewModel as the data context type for DataContextProxyBehavior; the class adds no
 * members, so all behavior comes from the base class.
 */
using System.Windows;
using Catel.Collections;
using Catel.MVVM;
using Catel.MVVM.Converters;
using Grpc.Core;
using Valsalor.Library.Extensions.Core;
using PLMPerformanceAnalytics.Behaviors;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels;

namespace PLMPerformanceAnalytics.ViewModels;

public class ContentViewModelDataContextProxy : DataContextProxyBehavior<ContentViewModel>
{
}
