/*
 * Forwards maintenance events (log messages, progress, status reset and time-zone updates) to
 * callbacks that a caller assigns; each notify method silently does nothing when its callback is
 * unset.
 */
namespace PLMPerformanceAnalytics.Data {
	public class DatabaseMaintenanceNotifyHandlers {

		public delegate void MessageDelegate(string message, bool isConnectionMessage, bool isLineContinuation);
		/// <summary>
		/// The getter is private, so outside code can only assign the callback and must go through
		/// Message to fire it.
		/// </summary>
		public MessageDelegate? MessageHandler { private get; set; }

		public delegate void ProgressValueHandlerDelegate(double value, double maxValue);
		public ProgressValueHandlerDelegate? ProgressValueHandler { private get; set; }

		public Action? DatabaseStatusClearedHandler { private get; set; }

		public Action? TimeZonesUpdatedHandler { private get; set; }

		public void Message(string message, bool isConnectionMessage = false, bool isLineContinuation = false) {
			this.MessageHandler?.Invoke(message, isConnectionMessage, isLineContinuation);
		}

		/// <summary>
		/// Scales a percentage to a 0–100 range, e.g. 40 becomes Progress(40.0, 100).
		/// </summary>
		public void Progress(int percentValue) {
			Progress(Convert.ToDouble(percentValue), 100);
		}

		public void Progress(double value, double maxValue) {
			this.ProgressValueHandler?.Invoke(value, maxValue);
		}

		public void DatabaseStatusCleared() {
			this.DatabaseStatusClearedHandler?.Invoke();
		}

		public void TimeZonesUpdated() {
			this.TimeZonesUpdatedHandler?.Invoke();
		}

	}
}
