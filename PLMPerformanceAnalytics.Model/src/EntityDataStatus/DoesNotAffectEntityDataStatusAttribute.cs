/*
 * Marks a property whose change notifications leave generation and entity status untouched.
 */
namespace PLMPerformanceAnalytics.Model.EntityDataStatus
{
	[AttributeUsage(AttributeTargets.Property)]
	public class DoesNotAffectEntityDataStatusAttribute : Attribute
	{
	}
}
