using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Valsalor.Library.Extensions.Core;

namespace PLMPerformanceAnalytics.Data
{
    /// <summary>
    /// Provides connection options.
    /// </summary>
    public class DatabaseConnectionOptions : INotifyPropertyChanged
    {
        /// <summary>
        /// String fields start empty rather than null, though a setter can still store null.
        /// </summary>
        private string               databaseServer       = string.Empty;
        private string               databaseName         = string.Empty;
        /// <summary>
        /// This starts at the enum's default value until it is set.
        /// </summary>
        private DatabaseAuthenticationMethod authenticationMethod;
        private string               userId               = string.Empty;
        private string               password             = string.Empty;

        /// <summary>
        /// Gets or sets the server.
        /// </summary>
        public string DatabaseServer
        {
            get => databaseServer;

            set
            {
                // The comparison is ordinal, so "Server" to "server" counts as a change. Assigning
                // an equal value raises no event, so handlers run only on real changes.
                if (string.Equals(databaseServer, value, StringComparison.Ordinal))
                {
                    return;
                }

                databaseServer = value;
                OnPropertyChanged(nameof(DatabaseServer));
            }
        }

        /// <summary>
        /// Gets or sets the initial database.
        /// </summary>
        public string DatabaseName
        {
            get => databaseName;

            set
            {
                if (string.Equals(databaseName, value, StringComparison.Ordinal))
                {
                    return;
                }

                databaseName = value;
                OnPropertyChanged(nameof(DatabaseName));
            }
        }

        /// <summary>
        /// Gets or sets the authentication method.
        /// </summary>
        public DatabaseAuthenticationMethod AuthenticationMethod
        {
            get => authenticationMethod;

            set
            {
                // Assigning the current enum value raises no event.
                if (authenticationMethod == value)
                {
                    return;
                }

                authenticationMethod = value;
                OnPropertyChanged(nameof(AuthenticationMethod));
            }
        }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        public string UserId
        {
            get => userId;

            set
            {
                if (string.Equals(userId, value, StringComparison.Ordinal))
                {
                    return;
                }

                userId = value;
                OnPropertyChanged(nameof(UserId));
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password
        {
            get => password;

            set
            {
                // Like the other strings, an ordinal match skips the event.
                if (string.Equals(password, value, StringComparison.Ordinal))
                {
                    return;
                }

                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }
        
        /// <summary>
        /// Deep clone this instance...
        /// </summary>
        /// <returns></returns>
        public DatabaseConnectionOptions Clone()
        {
            // This is a deep copy by JSON round trip. Public properties, Password included, are
            // copied; event handlers are not, so the clone starts with no PropertyChanged
            // subscribers.
            return this.SerializeToJsonString().DeserializeJsonTo<DatabaseConnectionOptions>();
        }

        /// <summary>
        /// Event is raised when a property value has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // The event is raised synchronously after the field is stored, so handlers read the
            // new value. The null check skips raising when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
