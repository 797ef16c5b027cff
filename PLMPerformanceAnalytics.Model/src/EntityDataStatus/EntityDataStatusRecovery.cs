/*
 * Snapshots an entity's generation and status when constructed so RollbackStatus can put both
 * back; an entity without data status makes rollback do nothing.
 */
namespace PLMPerformanceAnalytics.Model.EntityDataStatus
{
	public class EntityDataStatusRecovery
	{
		private readonly IEntityDataStatus? entityDataStatus;
		private readonly long? originalGeneration;
		private readonly EntityStatus? originalEntityStatus;

		public EntityDataStatusRecovery(Entity entity)
		{
			if (entity is not IDataStatusEntity dataStatusEntity) { return; }
			entityDataStatus = dataStatusEntity.GetDataStatus();
			originalGeneration = entityDataStatus.Generation;
			originalEntityStatus = entityDataStatus.EntityStatus;
		}

		public void RollbackStatus()
		{
			if (entityDataStatus == null) { return; }
			// Generation is restored before status, and each setter raises DataStatusChanged only
			// if its value actually differs.
			if (originalGeneration.HasValue) { entityDataStatus.SetGeneration(originalGeneration.Value); }
			if (originalEntityStatus.HasValue) { entityDataStatus.SetEntityStatus(originalEntityStatus.Value); }
		}
	}
}
