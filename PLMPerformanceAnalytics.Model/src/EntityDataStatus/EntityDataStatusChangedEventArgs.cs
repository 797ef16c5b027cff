/*
 * Carries one data-status change, either a generation change or an entity status change, because
 * each constructor sets only its own flag and leaves the other pair of values at their defaults.
 */
namespace PLMPerformanceAnalytics.Model.EntityDataStatus
{
	public class EntityDataStatusChangedEventArgs : EventArgs
	{
		public EntityDataStatusChangedEventArgs(IDataStatusEntity entity, long oldGeneration, long newGeneration)
		{
			this.Entity = entity;
			// Equal old and new values give false here, and EntityDataStatus then raises no event.
			this.GenerationChanged = newGeneration != oldGeneration;
			this.EntityStatusChanged = false;
			this.OldGeneration = oldGeneration;
			this.NewGeneration = newGeneration;
		}

		public EntityDataStatusChangedEventArgs(IDataStatusEntity entity, EntityStatus oldEntityStatus, EntityStatus newEntityStatus)
		{
			this.Entity = entity;
			this.GenerationChanged = false;
			this.EntityStatusChanged = newEntityStatus != oldEntityStatus;
			this.OldEntityStatus = oldEntityStatus;
			this.NewEntityStatus = newEntityStatus;
		}

		public IDataStatusEntity Entity { get; }

		public bool GenerationChanged { get; }
		public long OldGeneration { get; }
		public long NewGeneration { get; }

		public bool EntityStatusChanged { get; }
		public EntityStatus OldEntityStatus { get; }
		public EntityStatus NewEntityStatus { get; }
	}
}
