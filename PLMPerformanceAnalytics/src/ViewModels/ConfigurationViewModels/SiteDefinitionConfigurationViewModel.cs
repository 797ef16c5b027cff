/*
 * Wraps one SiteDefinition entity so that a property editor and a data grid can change its site,
 * database, Oracle, MSSQL and script settings. Apart from DbPassword, each getter reads the entity
 * and each setter compares the new value with the getter, writes the entity, and then calls the
 * base class's OnPropertyChanged. The view model keeps no values of its own. The attributes supply
 * the group, label and help text for each property. GetDataGridFields lists the properties that
 * become grid columns, in column order.
 */
namespace PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using PLMPerformanceAnalytics.Data;
    using PLMPerformanceAnalytics.Model.Configuration;
    using VALSALOR.Tools;

    /// <summary>
    /// Edits a SiteDefinition in place, holding the connection settings of one site. Every property
    /// writes through to the wrapped entity.
    /// </summary>
    public class SiteDefinitionConfigurationViewModel
        : ConfigurationEntityViewModel<SiteDefinition, SiteDefinitionConfigurationViewModel>
    {
        /// <summary>
        /// Starts from a new entity obtained from the repository.
        /// </summary>
        public SiteDefinitionConfigurationViewModel()
            : base(Repository<SiteDefinition>.CreateNew())
        {
        }

        /// <summary>
        /// Wraps an existing entity, so edits change it immediately.
        /// </summary>
        public SiteDefinitionConfigurationViewModel(SiteDefinition entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Category names in this class are literal strings repeated on each property, so a typo in
        /// one copy splits that property into a section of its own.
        /// </summary>
        [Category("Site")]
        [DisplayName("Site Id")]
        [Description("The ID name of the site.\nVariable: #TcSiteId#")]
        public string SiteId
        {
            // The getter goes straight to the entity, so a change made to the entity elsewhere
            // shows on the next read, but this class raises no notification for it.
            get { return this.Entity.SiteId; }
            // The setter compares against the getter and not against a stored field, so it always
            // sees the entity's current value. Under string.Equals, null and "" are different
            // values, so changing a field from null to an empty string still notifies.
            set
            {
                // Writes of an equal value return early without notifying. The comparison is
                // ordinal, so case-only changes still count. The other string properties here
                // follow the same rule.
                if (string.Equals(this.SiteId, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.Entity.SiteId = value;

                // nameof ties the notified name to the property, so renaming the property also
                // renames the notification.
                this.OnPropertyChanged(nameof(SiteId));
            }
        }

        [Category("Site")]
        [DisplayName("Enabled")]
        [Description("Specifies if this site definition is enabled.\nVariable: #TcSite.SiteAktive_bol#")]
        public bool IsEnabled
        {
            // For bool and enum properties the setter uses == instead of string.Equals. For
            // example, setting true on an already enabled site returns early and raises nothing.
            get { return this.Entity.IsEnabled; }
            set
            {
                if (this.IsEnabled == value)
                {
                    return;
                }

                this.Entity.IsEnabled = value;

                this.OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Enum-typed, so the editor can only offer the values that TCArchitecture_enum defines.
        /// </summary>
        [Category("Database Basics")]
        [DisplayName("TC Architecture")]
        [Description("The TeamCenter architecture to be used.\nVariable: #TcSite.TCArchitecture#")]
        public TCArchitecture_enum TCArchitecture
        {
            // Reads and writes go to the entity's TCArchitecture, and the editor offers only the
            // enum's members.
            get { return this.Entity.TCArchitecture; }
            set
            {
                if (this.TCArchitecture == value)
                {
                    return;
                }

                this.Entity.TCArchitecture = value;

                this.OnPropertyChanged(nameof(TCArchitecture));
            }
        }

        [Category("Database Basics")]
        [DisplayName("DB Provider")]
        [Description("The database provider to be used.\nVariable: #TcSite.DBProvider#")]
        public DBProvider_enum DbProvider
        {
            get { return this.Entity.DbProvider; }
            set
            {
                if (this.DbProvider == value)
                {
                    return;
                }

                // Only DbProvider is written and notified. The Oracle and MSSQL properties keep
                // their values and raise no notification of their own when the provider changes.
                this.Entity.DbProvider = value;

                this.OnPropertyChanged(nameof(DbProvider));
            }
        }

        /// <summary>
        /// The description names two variables for this one value, and both show as help text in
        /// the editor.
        /// </summary>
        [Category("Database Basics")]
        [DisplayName("DB UserName")]
        [Description("The login name for database access.\nVariable: #TcUser#, #TcSite.UserName#")]
        public string DbUserName
        {
            get { return this.Entity.DbUserName; }
            set
            {
                if (string.Equals(this.DbUserName, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The user name is stored exactly as typed, with no trimming, so leading or
                // trailing spaces become part of the stored value.
                this.Entity.DbUserName = value;

                this.OnPropertyChanged(nameof(DbUserName));
            }
        }

        [Category("Database Basics")]
        [DisplayName("DB Password")]
        [Description("The login name for database access.\nVariable: #TcSite.UserPW#")]
        public string DbPassword
        {
            // The getter always returns a fixed mask. The stored password is never shown, whether
            // in the grid or in the property editor.
            get { return "**********"; }
            // The setter compares with the mask and not with the stored password, so it can't tell
            // whether the new text matches the current password. Any text other than the mask is
            // written.
            set
            {
                // The value is compared against the mask. Writing the mask text back unchanged is
                // therefore ignored, and it does not replace the stored password.
                if (string.Equals(this.DbPassword, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The text is stored in DbPasswordEncrypted exactly as received, and this setter
                // does not change it. For example, setting "abc" stores "abc", and DbPassword
                // still reads back as the ten-asterisk mask. Setting null differs from the mask,
                // so null is written too.
                this.Entity.DbPasswordEncrypted = value;

                // Raised even though the displayed text stays the same, so listeners still learn
                // that the stored value changed.
                this.OnPropertyChanged(nameof(DbPassword));
            }
        }

        /// <summary>
        /// [MaxLength] without an argument sets no specific length limit.
        /// </summary>
        [MaxLength]
        [Category("ScriptParameters")]
        [DisplayName("ScriptParameters")]
        [Description("Parameters as script part (e.g. set var=value).\n" +
                     "Priority 2, insert in resulting script at position 3.\n" +
                     "Variable: #JobScriptParametersExtended#")]
        public string ScriptParameters
        {
            // Per its description, this text goes into a generated script. The setter stores it as
            // typed, including any line breaks.
            get { return this.Entity.ScriptParameters; }
            set
            {
                if (string.Equals(this.ScriptParameters, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.Entity.ScriptParameters = value;

                this.OnPropertyChanged(nameof(ScriptParameters));
            }
        }

        /// <summary>
        /// The Oracle settings are kept whatever DbProvider says. Nothing here clears them when the
        /// provider changes. The same holds for the MSSQL settings below.
        /// </summary>
        [Category("Oracle DB Provider configuration")]
        [DisplayName("TnsNames.ora path")]
        [Description("The full path to the oracle TnsNames.ora file.\nVariable: #TcSite.Tns_Admin#")]
        public string OracleTnsNamesOraPath
        {
            // The path is stored as typed. Nothing here checks that it exists or points to a
            // TnsNames.ora file.
            get { return this.Entity.OracleTnsNamesOraPath; }
            set
            {
                if (string.Equals(this.OracleTnsNamesOraPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.Entity.OracleTnsNamesOraPath = value;

                this.OnPropertyChanged(nameof(OracleTnsNamesOraPath));
            }
        }

        [Category("Oracle DB Provider configuration")]
        [DisplayName("TNS alias name")]
        [Description("The oracle TNS alias name to be used.\nVariable: #TcSite.DBNetworkAlias#")]
        public string OracleTnsAlias
        {
            // The alias is stored as typed. Its form is not checked against the file named by
            // OracleTnsNamesOraPath.
            get { return this.Entity.OracleTnsAlias; }
            set
            {
                if (string.Equals(this.OracleTnsAlias, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.Entity.OracleTnsAlias = value;

                this.OnPropertyChanged(nameof(OracleTnsAlias));
            }
        }

        [Category("Oracle DB Provider configuration")]
        [DisplayName("BIN directory")]
        [Description("The path to the oracle binaries directory.\nVariable: #TcSite.OracleBin#")]
        public string OracleBinDir
        {
            // Stored as given, on its own, with no link made here to OracleHomeDir.
            get { return this.Entity.OracleBinDir; }
            set
            {
                if (string.Equals(this.OracleBinDir, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.Entity.OracleBinDir = value;

                this.OnPropertyChanged(nameof(OracleBinDir));
            }
        }

        [Category("Oracle DB Provider configuration")]
        [DisplayName("HOME Directory")]
        [Description("The path to the oracle home directory.\nVariable: #TcSite.OracleHome#")]
        public string OracleHomeDir
        {
            // The same pattern as OracleBinDir. Each Oracle directory property is stored and
            // notified independently.
            get { return this.Entity.OracleHomeDir; }
            set
            {
                if (string.Equals(this.OracleHomeDir, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.Entity.OracleHomeDir = value;

                this.OnPropertyChanged(nameof(OracleHomeDir));
            }
        }

        /// <summary>
        /// Per its description, leaving this unset keeps the default schema.
        /// </summary>
        [Category("Oracle DB Provider configuration")]
        [DisplayName("Infodba replacement")]
        [Description("If defined, the default infodba schema is replaced with this one.\nVariable: n/a")]
        public string OracleInfodbaSchemaReplacement
        {
            get { return this.Entity.OracleInfodbaSchemaReplacement; }
            set
            {
                if (string.Equals(this.OracleInfodbaSchemaReplacement, value, StringComparison.Ordinal))
                {
                    return;
                }

                // "Unset" is not defined here. The setter stores null and "" as distinct values
                // and notifies when switching between them.
                this.Entity.OracleInfodbaSchemaReplacement = value;

                this.OnPropertyChanged(nameof(OracleInfodbaSchemaReplacement));
            }
        }

        [Category("MSSQL DB Provider configuration")]
        [DisplayName("Server name")]
        [Description("The server name (and optional instance name) of the MSSQL-Server. Example: server or server\\instance")]
        public string MsSqlServerName
        {
            // The C# literal "\\" gives one backslash, so the editor shows the example as
            // server\instance.
            get { return this.Entity.MsSqlServerName; }
            set
            {
                if (string.Equals(this.MsSqlServerName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.Entity.MsSqlServerName = value;

                this.OnPropertyChanged(nameof(MsSqlServerName));
            }
        }

        [Category("MSSQL DB Provider configuration")]
        [DisplayName("Database name")]
        [Description("The name of the MSSQL database")]
        public string MsSqlDatabaseName
        {
            get { return this.Entity.MsSqlDatabaseName; }
            set
            {
                if (string.Equals(this.MsSqlDatabaseName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.Entity.MsSqlDatabaseName = value;

                this.OnPropertyChanged(nameof(MsSqlDatabaseName));
            }
        }

        [Category("MSSQL DB Provider configuration")]
        [DisplayName("Alternative connection string")]
        [Description("An alternative connection string to be used")]
        public string MsSqlAlternativeConnectionString
        {
            get { return this.Entity.MsSqlAlternativeConnectionString; }
            set
            {
                if (string.Equals(this.MsSqlAlternativeConnectionString, value, StringComparison.Ordinal))
                {
                    return;
                }

                // This string is stored separately from MsSqlServerName and MsSqlDatabaseName. The
                // setter neither builds it from them nor compares it with them.
                this.Entity.MsSqlAlternativeConnectionString = value;

                this.OnPropertyChanged(nameof(MsSqlAlternativeConnectionString));
            }
        }

        /// <summary>
        /// DbPassword yields a column that always shows the mask. ScriptParameters is yielded last,
        /// although it is declared earlier in the class.
        /// </summary>
        protected static IEnumerable<(Infragistics.Windows.DataPresenter.Field field, string category)> GetDataGridFields()
        {
            // Each lambda names its property in a way the compiler checks, so renaming a property
            // breaks the build here instead of leaving a column silently unbound. The yield order
            // sets the column order.
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.SiteId);
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.IsEnabled);
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.TCArchitecture);
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.DbProvider);
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.DbUserName);
            // Because DbPassword's getter always returns the mask, this column shows the same ten
            // asterisks on every row.
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.DbPassword);
            // The Oracle and MSSQL columns are yielded for every row, whatever that row's
            // DbProvider is, so a row shows both groups side by side.
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.OracleTnsNamesOraPath);
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.OracleTnsAlias);
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.OracleBinDir);
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.OracleHomeDir);
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.OracleInfodbaSchemaReplacement);
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.MsSqlServerName);
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.MsSqlDatabaseName);
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.MsSqlAlternativeConnectionString);
            // Because the method is an iterator, the pairs are built anew each time the sequence
            // is enumerated, and they are not cached here.
            yield return CreateDataGridFieldForProperty((SiteDefinitionConfigurationViewModel p) => p.ScriptParameters);
        }
    }
}
