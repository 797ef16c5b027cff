// Stand-in for Microsoft.Xaml.Behaviors.TriggerBase: a trigger attached to one element (the client only stores
// and attaches triggers; it defines no trigger actions).
namespace Microsoft.Xaml.Behaviors;

public abstract class TriggerBase : AttachedObjectBase
{
}
