/*
 * Wraps a JobClient entity for editing in a configuration grid, with every property reading and
 * writing the entity directly. Each setter skips unchanged values before it raises
 * PropertyChanged, and the time zone is exposed as read-only display text. The Category,
 * DisplayName and Description attributes carry the grouping, column label and tooltip text, and
 * GetDataGridFields yields one field per property in declaration order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Infragistics.Windows.DataPresenter;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Configuration;

namespace PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels
{
    public class JobClientConfigurationViewModel : ConfigurationEntityViewModel<JobClient, JobClientConfigurationViewModel>
    {

        #region Constructors

        /// <summary>
        /// The parameterless constructor wraps a freshly created entity from the repository, and
        /// the other wraps an existing one.
        /// </summary>
        public JobClientConfigurationViewModel() : base(Repository<JobClient>.CreateNew())
        { 
        }

        public JobClientConfigurationViewModel(JobClient entity) : base(entity)
        {
        }

        #endregion

        #region Data Properties

        [Category("Host Details")]
        [DisplayName("Is Enabled")]
        [Description("Disabled clients will not get jobs from the PPA service.")]
        public bool IsEnabled
        {
            get => Entity.IsEnabled;
            set
            {
                // The equality guard keeps repeated writes of the same flag from raising
                // PropertyChanged.
                if (IsEnabled == value) return;
                Entity.IsEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        [Category("Host Details")]
        [DisplayName("Computername")]
        [Description("The name of the system as returned by %ComputerName% variable")]
        public string HostName
        {
            get => Entity.HostName;
            set
            {
                // The ordinal comparison counts a case-only rename such as "host01" to "HOST01" as
                // a change.
                if (string.Equals(HostName, value, StringComparison.Ordinal)) return;
                Entity.HostName = value;
                OnPropertyChanged(nameof(HostName));
            }
        }

        [Category("Host Details")]
        [DisplayName("Full-qualified DNS-Name")]
        [Description("The FQDN of the system as returned by [System.Net.NetworkInformation.IPGlobalProperties]::GetIPGlobalProperties()")]
        public string HostDnsName
        {
            get => Entity.HostDnsName;
            set
            {
                if (string.Equals(HostDnsName, value, StringComparison.Ordinal)) return;
                Entity.HostDnsName = value;
                OnPropertyChanged(nameof(HostDnsName));
            }
        }

        /// <summary>
        /// The property is read-only and yields "" when the entity has no time zone, so the column
        /// never shows null.
        /// </summary>
        [Category("Host Details")]
        [DisplayName("TimeZone")]
        [Description("The timezone as reported by the JobClient.")]
        public string TimeZoneDisplayName => Entity.TimeZoneInfo?.DisplayName ?? "";

        /// <summary>
        /// DataGridFieldBuilder gives a multiline editor to string properties that carry MaxLength,
        /// so this attribute makes the schedule editable as multi-line text.
        /// </summary>
        [MaxLength]
        [Category("Client Control")]
        [DisplayName("Time Schedule")]
        [Description("Time Schedule definition for Job Client.")]
        public string JobClientTimeSchedule
        {
            get => Entity.JobClientTimeSchedule;
            set
            {
                if (string.Equals(JobClientTimeSchedule, value, StringComparison.Ordinal)) return;
                Entity.JobClientTimeSchedule = value;
                OnPropertyChanged(nameof(JobClientTimeSchedule));
            }
        }

        [Category("Client Control")]
        [DisplayName("Reboot")]
        [Description("If enabled, Client will be rebooted immediately.")]
        public bool RebootImmediately
        {
            get => Entity.RebootImmediately;
            set
            {
                if (RebootImmediately == value) return;
                Entity.RebootImmediately = value;
                OnPropertyChanged(nameof(RebootImmediately));
            }
        }

        [Category("Client Control")]
        [DisplayName("Reboot On Pending")]
        [Description("If enabled, Client will be rebooted when e reboot is required from the client (e.g. after windows updates).")]
        public bool RebootOnPending
        {
            get => Entity.RebootOnPending;
            set
            {
                if (RebootOnPending == value) return;
                Entity.RebootOnPending = value;
                OnPropertyChanged(nameof(RebootOnPending));
            }
        }

        /// <summary>
        /// MaxLength gives this string the multiline editor as well, which fits script text spread
        /// over several lines.
        /// </summary>
        [MaxLength]
        [Category("ScriptParameters")]
        [DisplayName("ScriptParameters")]
        [Description("Parameters as script part (e.g. set var=value).\nPriority 1, insert in resulting script at position 4.\nVariable: #JobScriptParametersExtended#")]
        public string ScriptParameters
        {
            get => Entity.ScriptParameters;
            set
            {
                if (string.Equals(ScriptParameters, value, StringComparison.Ordinal)) return;
                Entity.ScriptParameters = value;
                OnPropertyChanged(nameof(ScriptParameters));
            }
        }

        # endregion

        #region Data Grid Configuration

        /// <summary>
        /// The new modifier hides the base's static member, and the fields are yielded lazily in
        /// the order they are listed here.
        /// </summary>
        protected new static IEnumerable<(Field field, string category)> GetDataGridFields()
        {
            yield return CreateDataGridFieldForProperty(p => p.IsEnabled);

            yield return CreateDataGridFieldForProperty(p => p.HostName);
            yield return CreateDataGridFieldForProperty(p => p.HostDnsName);
            // The property has no setter, but it is still yielded as a field so the reported zone
            // can be seen in the grid.
            yield return CreateDataGridFieldForProperty(p => p.TimeZoneDisplayName);

            yield return CreateDataGridFieldForProperty(p => p.JobClientTimeSchedule);

            yield return CreateDataGridFieldForProperty(p => p.RebootImmediately);
            yield return CreateDataGridFieldForProperty(p => p.RebootOnPending);

            yield return CreateDataGridFieldForProperty(p => p.ScriptParameters);
        }

        #endregion

    }
}
