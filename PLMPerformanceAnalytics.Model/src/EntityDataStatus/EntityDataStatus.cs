using System.Linq;
using System.Reflection;

namespace PLMPerformanceAnalytics.Model.EntityDataStatus
{
	internal class EntityDataStatus<TEntity> : IEntityDataStatus where TEntity : NotifyPropertyChangedEntity, IDataStatusEntity
	{
		private readonly TEntity entity;
		private long generation;
		private EntityStatus entityStatus;

		internal EntityDataStatus(TEntity entity)
			: this(entity, 0, EntityStatus.New)
		{ }

		internal EntityDataStatus(TEntity entity, long generation, EntityStatus entityStatus)
		{
			this.entity = entity;
			// The entity's event holds this tracker, so the tracker lives as long as the entity.
			entity.PropertyChanged += (_, args) => { OnEntityPropertyChanged(args.PropertyName); };
			this.generation = generation;
			this.entityStatus = entityStatus;
		}

		public long Generation => generation;

		void IEntityDataStatus.SetGeneration(long newGeneration)
		{
			long oldGeneration = generation;
			generation = newGeneration;
			OnDataStatusChanged(new(entity, oldGeneration, newGeneration));
		}

		public EntityStatus EntityStatus => entityStatus;

		public void SetEntityStatus(EntityStatus newEntityStatus)
		{
			EntityStatus oldEntityStatus = entityStatus;
			entityStatus = newEntityStatus;
			OnDataStatusChanged(new(entity, oldEntityStatus, entityStatus));
		}

		public void SetToUnchanged() { SetEntityStatus(EntityStatus.Unchanged); }

		public void SetToDeleted() { SetEntityStatus(EntityStatus.Deleted); }

		// This method is the event handler for the events of the tracked entity and acknowledges PropertyChangedEvents to update Generation and EntityStatus
		// if needed.
		private void OnEntityPropertyChanged(string? propertyName)
		{
			// A null or empty name, the convention for "all properties changed", is ignored.
			if (string.IsNullOrEmpty(propertyName)) { return; }
			if (!DoesPropertyAffectDataStatus(propertyName)) { return; }
			// Generation only advances on the first change after Unchanged. E.g. at generation 3,
			// two edits after SetToUnchanged give 4, not 5. Only an Unchanged entity becomes Dirty:
			// a New one stays New and a Deleted one stays Deleted.
			if (entityStatus == EntityStatus.Unchanged) {
				long oldGeneration = generation;
				Interlocked.Increment(ref generation);
				OnDataStatusChanged(new(entity, oldGeneration, generation));
				SetEntityStatus(EntityStatus.Dirty);
			}
		}

		/// <summary>
		/// This is static per closed generic type, so each entity type scans its attributes once.
		/// </summary>
		private static HashSet<string>? doesNotAffectDataStatusPropertyNames;
		private bool DoesPropertyAffectDataStatus(string propertyName)
		{
			if (doesNotAffectDataStatusPropertyNames == null) {
				doesNotAffectDataStatusPropertyNames = new(
					typeof(TEntity)
					.GetProperties(BindingFlags.Public | BindingFlags.Instance)
					.Where(x => x.GetCustomAttributes<DoesNotAffectEntityDataStatusAttribute>().Any())
					.Select(x => x.Name)
					.ToList());
			}
			return !doesNotAffectDataStatusPropertyNames.Contains(propertyName);
		}

		public override string ToString()
		{
			return $"Generation: {Generation}, EntityStatus: {EntityStatus}";
		}

		public event EventHandler<EntityDataStatusChangedEventArgs>? DataStatusChanged;

		/// <summary>
		/// Setting a value equal to the current one raises no event.
		/// </summary>
		protected virtual void OnDataStatusChanged(EntityDataStatusChangedEventArgs e)
		{
			if (e.GenerationChanged || e.EntityStatusChanged) {
				this.DataStatusChanged?.Invoke(this, e);
			}
		}
	}
}
