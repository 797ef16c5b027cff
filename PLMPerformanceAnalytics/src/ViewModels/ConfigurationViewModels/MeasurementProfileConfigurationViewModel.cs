/*
 * Wraps a measurement profile entity for the configuration grid, adding only constructors; the
 * parameterless one starts from a new entity created by the repository.
 */
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Configuration;
using Infragistics.Windows.DataPresenter;

namespace PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels
{
	public class MeasurementProfileConfigurationViewModel : ConfigurationEntityViewModel<MeasurementProfile, MeasurementProfileConfigurationViewModel>
	{
		public MeasurementProfileConfigurationViewModel() : base(Repository<MeasurementProfile>.CreateNew())
		{ }

		public MeasurementProfileConfigurationViewModel(MeasurementProfile entity) : base(entity)
		{ }
	}
}
