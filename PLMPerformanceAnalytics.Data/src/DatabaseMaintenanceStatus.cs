/*
 * Holds the observable state of a database server connection and the selected database, raising
 * PropertyChanged so bound views refresh. Setters are internal, so code inside this assembly
 * writes the state and other assemblies only read it. Each setter returns early when the value is
 * unchanged, so an event fires only on a real change. The two computed properties,
 * RequiresSchemaUpdate and IsForeignDatabase, have no setter of their own; the setters of the
 * fields they read raise notifications for them as well.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace PLMPerformanceAnalytics.Data {
	public class DatabaseMaintenanceStatus : INotifyPropertyChanged {

		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>
		/// Callers pass nameof(...) so the raised name stays tied to the property it refers to.
		/// </summary>
		protected void OnPropertyChanged(string propertyName) {
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private string servername = "";
		public string Servername {
			get { return this.servername; }
			internal set {
				// Ordinal comparison: values that differ only in case count as a change and raise
				// a notification.
				if (string.Equals(this.servername, value, StringComparison.Ordinal)) return;
				this.servername = value;
				OnPropertyChanged(nameof(Servername));
			}
		}

		private string serverVersion = "";
		public string ServerVersion {
			get { return this.serverVersion; }
			internal set {
				if (string.Equals(this.serverVersion, value, StringComparison.Ordinal)) return;
				this.serverVersion = value;
				OnPropertyChanged(nameof(ServerVersion));
			}
		}

		private bool serverConnectionTestOk = false;
		public bool ServerConnectionTestOk {
			get { return this.serverConnectionTestOk; }
			internal set {
				if (this.serverConnectionTestOk == value) return;
				this.serverConnectionTestOk = value;
				OnPropertyChanged(nameof(ServerConnectionTestOk));
			}
		}

		private string serverConnectionFailureReason = "";
		public string ServerConnectionFailureReason {
			get { return this.serverConnectionFailureReason; }
			internal set {
				if (string.Equals(this.serverConnectionFailureReason, value, StringComparison.Ordinal)) return;
				this.serverConnectionFailureReason = value;
				OnPropertyChanged(nameof(ServerConnectionFailureReason));
			}
		}

		/// <summary>
		/// Placeholder entry shown until a connection fills in real database names.
		/// </summary>
		private string[] existingDatabaseNames = ["Connect to the Server for populating the database list"];
		public string[] ExistingDatabaseNames {
			get { return this.existingDatabaseNames; }
			internal set {
				// Equals on arrays compares references, so assigning a new array with the same
				// contents still raises a notification, while reassigning the same instance does
				// not.
				if (Equals(ExistingDatabaseNames, value)) return;
				this.existingDatabaseNames = value;
				OnPropertyChanged(nameof(ExistingDatabaseNames));
			}
		}

		private string defaultDatabaseFolder = "";
		public string DefaultDatabaseFolder {
			get { return this.defaultDatabaseFolder; }
			internal set {
				if (string.Equals(this.defaultDatabaseFolder, value, StringComparison.Ordinal)) return;
				this.defaultDatabaseFolder = value;
				OnPropertyChanged(nameof(DefaultDatabaseFolder));
			}
		}

		private string defaultTransactionLogFolder = "";
		public string DefaultTransactionLogFolder {
			get { return this.defaultTransactionLogFolder; }
			internal set {
				if (string.Equals(this.defaultTransactionLogFolder, value, StringComparison.Ordinal)) return;
				this.defaultTransactionLogFolder = value;
				OnPropertyChanged(nameof(DefaultTransactionLogFolder));
			}
		}

		private bool databaseExistenceIsKnown = false;
		public bool DatabaseExistenceIsKnown {
			get { return this.databaseExistenceIsKnown; }
			internal set {
				if (this.databaseExistenceIsKnown == value) return;
				this.databaseExistenceIsKnown = value;
				OnPropertyChanged(nameof(DatabaseExistenceIsKnown));
			}
		}

		private bool databaseExists = false;
		public bool DatabaseExists {
			get { return this.databaseExists; }
			internal set {
				if (this.databaseExists == value) return;
				this.databaseExists = value;
				// IsForeignDatabase is computed from DatabaseExists, so its listeners are notified
				// here too.
				OnPropertyChanged(nameof(IsForeignDatabase));
				OnPropertyChanged(nameof(DatabaseExists));
			}
		}

		private string databaseQueryFailureReason = "";
		public string DatabaseQueryFailureReason {
			get { return this.databaseQueryFailureReason; }
			internal set {
				if (string.Equals(this.databaseQueryFailureReason, value, StringComparison.Ordinal)) return;
				this.databaseQueryFailureReason = value;
				OnPropertyChanged(nameof(DatabaseQueryFailureReason));
			}
		}

		private int? ppaDatabaseVersion = null;
		public int? PpaDatabaseVersion {
			get { return this.ppaDatabaseVersion; }
			internal set {
				// Nullable.Equals treats two nulls as equal and null versus a number as different,
				// so moving between unknown and known versions raises the event.
				if (Nullable.Equals(PpaDatabaseVersion, value)) return;
				this.ppaDatabaseVersion = value;
				// RequiresSchemaUpdate reads this version, so its listeners are told as well.
				OnPropertyChanged(nameof(RequiresSchemaUpdate));
				OnPropertyChanged(nameof(PpaDatabaseVersion));
			}
		}

		private string currentDatabaseFolder = "";
		public string CurrentDatabaseFolder {
			get { return this.currentDatabaseFolder; }
			internal set {
				if (string.Equals(this.currentDatabaseFolder, value, StringComparison.Ordinal)) return;
				this.currentDatabaseFolder = value;
				OnPropertyChanged(nameof(CurrentDatabaseFolder));
			}
		}

		private string currentDatabaseFileName = "";
		public string CurrentDatabaseFileName {
			get { return this.currentDatabaseFileName; }
			internal set {
				if (string.Equals(this.currentDatabaseFileName, value, StringComparison.Ordinal)) return;
				this.currentDatabaseFileName = value;
				OnPropertyChanged(nameof(CurrentDatabaseFileName));
			}
		}

		private string currentTransactionLogFolder = "";
		public string CurrentTransactionLogFolder {
			get { return this.currentTransactionLogFolder; }
			internal set {
				if (string.Equals(this.currentTransactionLogFolder, value, StringComparison.Ordinal)) return;
				this.currentTransactionLogFolder = value;
				OnPropertyChanged(nameof(CurrentTransactionLogFolder));
			}
		}

		private string currentTransactionLogFileName = "";
		public string CurrentTransactionLogFileName {
			get { return this.currentTransactionLogFileName; }
			internal set {
				if (string.Equals(this.currentTransactionLogFileName, value, StringComparison.Ordinal)) return;
				this.currentTransactionLogFileName = value;
				OnPropertyChanged(nameof(CurrentTransactionLogFileName));
			}
		}

		private bool isEmptyDatabase = false;
		public bool IsEmptyDatabase {
			get { return this.isEmptyDatabase; }
			internal set {
				if (this.isEmptyDatabase == value) return;
				this.isEmptyDatabase = value;
				// Changing this flag can flip IsForeignDatabase.
				OnPropertyChanged(nameof(IsForeignDatabase));
				OnPropertyChanged(nameof(IsEmptyDatabase));
			}
		}

		private bool isLegacyPpaDatabase = false;
		public bool IsLegacyPpaDatabase {
			get { return this.isLegacyPpaDatabase; }
			internal set {
				if (this.isLegacyPpaDatabase == value) return;
				this.isLegacyPpaDatabase = value;
				OnPropertyChanged(nameof(IsForeignDatabase));
				OnPropertyChanged(nameof(IsLegacyPpaDatabase));
			}
		}

		private bool isPpaDatabase = false;
		public bool IsPpaDatabase {
			get { return this.isPpaDatabase; }
			internal set {
				if (this.isPpaDatabase == value) return;
				this.isPpaDatabase = value;
				// Both computed properties read IsPpaDatabase, so both are notified.
				OnPropertyChanged(nameof(RequiresSchemaUpdate));
				OnPropertyChanged(nameof(IsForeignDatabase));
				OnPropertyChanged(nameof(IsPpaDatabase));
			}
		}

		/// <summary>
		/// Only a PPA database can need an update. A null version counts as needing one, and the
		/// explicit null check is required because a lifted comparison such as null &lt; x is
		/// false. For example, a version one below RequiredVersion gives true, while a version at
		/// or above it gives false.
		/// </summary>
		public bool RequiresSchemaUpdate => IsPpaDatabase && (PpaDatabaseVersion == null || PpaDatabaseVersion < DatabaseSchemaInformation.RequiredVersion);

		private bool canMigrateLegacyPpaDatabase = false;
		public bool CanMigrateLegacyPpaDatabase {
			get { return this.canMigrateLegacyPpaDatabase; }
			internal set {
				if (this.canMigrateLegacyPpaDatabase == value) return;
				this.canMigrateLegacyPpaDatabase = value;
				// This flag feeds no computed property, so only its own notification fires.
				OnPropertyChanged(nameof(CanMigrateLegacyPpaDatabase));
			}
		}

		/// <summary>
		/// True for an existing database that is neither empty, legacy PPA nor current PPA. For
		/// example, DatabaseExists true with all three flags false gives true, while any one flag
		/// set gives false.
		/// </summary>
		public bool IsForeignDatabase => DatabaseExists && !(IsEmptyDatabase || IsLegacyPpaDatabase || IsPpaDatabase);

	}
}
