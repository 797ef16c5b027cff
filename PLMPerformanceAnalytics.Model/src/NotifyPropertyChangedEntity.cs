/*
 * Base entity that raises PropertyChanged, with the name defaulting to the calling member; the
 * internal interface lets code in this assembly raise the event on any such entity.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PLMPerformanceAnalytics.Model
{
	public abstract class NotifyPropertyChangedEntity : Entity, INotifyPropertyChanged, NotifyPropertyChangedEntity.ICanRaiseOnPropertyChanged
	{
		protected NotifyPropertyChangedEntity(Guid id) : base(id) { }

		// INotifyPropertyChanged
		public event PropertyChangedEventHandler? PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Explicit implementation, so the protected method is reachable from outside only through
		/// the interface.
		/// </summary>
		void ICanRaiseOnPropertyChanged.OnPropertyChanged(string? propertyName)
		{
			OnPropertyChanged(propertyName);
		}

		internal interface ICanRaiseOnPropertyChanged { void OnPropertyChanged(string? propertyName); }
	}
}
