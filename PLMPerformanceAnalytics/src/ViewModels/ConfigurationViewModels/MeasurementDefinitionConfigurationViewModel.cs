/*
 * Exposes a measurement definition entity's settings to a configuration data grid. Each editable
 * property reads and writes straight through to the wrapped entity and raises a change
 * notification only when the value actually differs. The script path drives the derived, read-only
 * CmdToolsParameters summary, so changing it also re-notifies that summary and the commands tied
 * to it. Commands are created lazily on first access and are always enabled, and each first checks
 * that client scripts are available. GetDataGridFields yields the grid columns in display order,
 * attaching button templates to the script path and summary columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using Catel.MVVM;
using Infragistics.Windows.DataPresenter;
using JF.PlmJobManager.JobServer.SubActions;
using Valsalor.Library.Extensions.Wpf.Commanding;
using JFPropertyEditor.Wpf;
using PLMPerformanceAnalytics.Controllers;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Views;
using Microsoft.Xaml.Behaviors;

namespace PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels
{
	public class MeasurementDefinitionConfigurationViewModel : ConfigurationEntityViewModel<MeasurementDefinition, MeasurementDefinitionConfigurationViewModel>
	{
		#region constructors
		/// <summary>
		/// Parameterless construction wraps a freshly created entity from the repository rather
		/// than an existing one.
		/// </summary>
		public MeasurementDefinitionConfigurationViewModel() : base(Data.Repository<MeasurementDefinition>.CreateNew())
		{ }

		public MeasurementDefinitionConfigurationViewModel(MeasurementDefinition entity) : base(entity)
		{ }

		#endregion constructors

		[Category("Measurement Definition")]
		[DisplayName("Enabled")]
		[Description("Specifies if this measurement definition is enabled.")]
		public bool IsEnabled
		{
			get { return Entity.IsEnabled; }
			set
			{
				// The equality guard keeps repeated writes of the same value from raising change
				// notifications.
				if (IsEnabled == value) return;
				Entity.IsEnabled = value;
				OnPropertyChanged(nameof(IsEnabled));
			}
		}

		[Category("Measurement Definition")]
		[DisplayName("Method")]
		[Description("The method used to execute the measurement")]
		public MeasurementMethod Method
		{
			get { return Entity.Method; }
			set
			{
				if (Method == value) return;
				Entity.Method = value;
				OnPropertyChanged(nameof(Method));
			}
		}

		[Category("Measurement Definition")]
		[DisplayName("Script Path")]
		[Description("The path to a script relative to #JobScriptRootDir#")]
		public string? ScriptPath
		{
			get { return Entity.ScriptPath; }
			set
			{
				// Ordinal comparison means paths that differ only in letter case count as a
				// change.
				if (string.Equals(ScriptPath, value, StringComparison.Ordinal)) return;
				Entity.ScriptPath = value;
				// CmdToolsParameters is computed from ScriptPath, so its bindings, and those of
				// the two script commands, are told to re-read before ScriptPath itself is
				// announced.
				OnPropertyChanged(nameof(CmdToolsParameters));
				OnPropertyChanged(nameof(SelectScriptPathCommand));
				OnPropertyChanged(nameof(EditCmdToolsParametersCommand));
				OnPropertyChanged(nameof(ScriptPath));
			}
		}

		private Command selectScriptPathCommand;
		public Command SelectScriptPathCommand => selectScriptPathCommand ??= new Command(() =>
		{
			if (!CustomClientScriptsManager.CheckAvailabilityWithNotAvailableReasonMessage()) return;
			// Leaving when no script is chosen keeps the current path and leaves the grid's
			// changed flag untouched.
			if (!CustomClientScriptsManager.TrySelectClientScript(ScriptPath, out string selectedScript)) return;
			// Assigning through the property, not the entity, raises the notifications that
			// refresh the summary column.
			ScriptPath = selectedScript;
			OnRequestDataGridSetIsDataChanged();
		}, () => true);

		private AsyncCommand editScriptCommand;
		public AsyncCommand EditScriptCommand => editScriptCommand ??= new AsyncCommand(async () =>
		{
			if (!CustomClientScriptsManager.CheckAvailabilityWithNotAvailableReasonMessage()) return;
			await CustomClientScriptsManager.EditClientScriptAsync(ScriptPath);
		}, () => true);

		[System.ComponentModel.DataAnnotations.MaxLength]
		[Category("Measurement Definition")]
		[DisplayName("ScriptParameters")]
		[Description("Parameters as script part (e.g. set var=value).\nPriority 2, insert in resulting script at position 3.\nVariable: #JobScriptParametersExtended#")]
		public string? ScriptParameters
		{
			get { return Entity.ScriptParameters; }
			set
			{
				if (string.Equals(ScriptParameters, value, StringComparison.Ordinal)) return;
				Entity.ScriptParameters = value;
				OnPropertyChanged(nameof(ScriptParameters));
			}
		}

		[System.ComponentModel.DataAnnotations.MaxLength]
		[Category("Measurement Definition")]
		[DisplayName("CMD-Tools Parameters")]
		[Description("Parameters for JobManager.CmdTools")]
		public string CmdToolsParameters
		{
			get
			{
				// Without the scripts manager the summary is a fixed placeholder text instead of
				// an empty string.
				if (!CustomClientScriptsManager.IsAvailable) return "Information not available.";
				var cmdToolsScript = new StringBuilder();
				var subActions = CustomClientScriptsManager.LoadSubActionSettingsFromFiles(CustomClientScriptsManager.GetClientScripts_DP(ScriptPath));
				foreach (var subActionSettings in subActions)
				{
					// Each entry after the first starts on a new line; for example, an entry with
					// Name "Build", Action "Run", Subaction "Export" and two parameters gives
					// "Build: Run // Export (2 Parameters)".
					if (cmdToolsScript.Length > 0) cmdToolsScript.AppendLine();
					if (!string.IsNullOrEmpty(subActionSettings.Name)) cmdToolsScript.Append($"{subActionSettings.Name}: ");
					if (!string.IsNullOrEmpty(subActionSettings.Action)) cmdToolsScript.Append($"{subActionSettings.Action}");
					cmdToolsScript.Append(" // ");
					// An entry without a Subaction ends the summary with "no SubAction", so any
					// entries after it are not listed.
					if (string.IsNullOrEmpty(subActionSettings.Subaction))
					{
						cmdToolsScript.Append("no SubAction");
						return cmdToolsScript.ToString();
					}
					cmdToolsScript.Append($"{subActionSettings.Subaction}");
					cmdToolsScript.Append(" (").Append($"{subActionSettings.Parameters.Count}").Append(" Parameters)");
				}
				return cmdToolsScript.ToString();
			}
		}

		private Command editCmdToolsParametersCommand;
		public Command EditCmdToolsParametersCommand => editCmdToolsParametersCommand ??= new Command(() =>
		{
			if (!CustomClientScriptsManager.CheckAvailabilityWithNotAvailableReasonMessage()) return;
			var client_DP = CustomClientScriptsManager.GetClientScripts_DP(ScriptPath);
			// The list is materialized so the editor changes the same objects that are later
			// written back.
			var subActionSettingsCollection = CustomClientScriptsManager.LoadSubActionSettingsFromFiles(client_DP).ToList();
			PropertyEditor.Show(subActionSettingsCollection, windowInitializer: window=>
			{
				// Saving happens when the editor window closes, to the script location resolved
				// when the command ran, and the summary is then re-read from the files.
				window.Closed += (s, e) =>
				{
					CustomClientScriptsManager.UpdateSubActionSettingsFiles(client_DP, subActionSettingsCollection);
					OnPropertyChanged(nameof(CmdToolsParameters));
				};
			});
		}, () => true);
		
		/// <summary>
		/// Hides the base version with new; fields are yielded in the order the grid shows them,
		/// and the script path and CMD-Tools columns get templates whose buttons bind to commands
		/// by property name.
		/// </summary>
		protected static new IEnumerable<(Field, string)> GetDataGridFields()
		{
			// -------------------------
			yield return CreateDataGridFieldForProperty(p => p.IsEnabled);

			// -------------------------
			yield return CreateDataGridFieldForProperty(p => p.Method);
			
			// -------------------------
			var selectScriptPathCommandIcon = new BitmapImage(new Uri("pack://application:,,,/Views/Images/SelectFile_16.png"));
			var editScriptCommandIcon = new BitmapImage(new Uri("pack://application:,,,/Views/Images/Edit_16.png"));
			var templateField = Views.TextWithButtonsField.Build()
				.AddButton(nameof(SelectScriptPathCommand), selectScriptPathCommandIcon, $"Select CUSTOM job script using file dialog")
				.AddButton(nameof(EditScriptCommand), editScriptCommandIcon, $"Edit the script using PSPad")
				.CreateField();

			yield return BuildDataGridFieldForProperty(p => p.ScriptPath).Create(templateField);

			// -------------------------
			yield return CreateDataGridFieldForProperty(p => p.ScriptParameters);

			// -------------------------
			var cmdToolsParametersEditControl = new ReadOnlyTextWithEditButtonField(nameof(EditCmdToolsParametersCommand));
			// The summary column is read-only; its edit button runs EditCmdToolsParametersCommand
			// to change the underlying files.
			yield return BuildDataGridFieldForProperty(p => p.CmdToolsParameters).Create(cmdToolsParametersEditControl);
		}
	}
}
