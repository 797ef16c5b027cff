namespace VALSALOR.Tools.PropertyGrid;

/// <summary>
/// Names the method or property whose IEnumerable result a property editor offers as the choices for this
/// property. Without a StaticSourceType the member is looked up on the edited object itself; a method gets
/// MethodParameters as its arguments.
/// </summary>
[AttributeUsage( AttributeTargets.Property, AllowMultiple = false )]
public class PropertyValueLookupSourceAttribute : Attribute
{
	public PropertyValueLookupSourceAttribute( string memberName, params object[] methodParameters )
		: this( null, memberName, methodParameters )
	{
	}

	public PropertyValueLookupSourceAttribute( Type? staticSourceType, string memberName, params object[] methodParameters )
	{
		StaticSourceType = staticSourceType;
		MemberName = memberName;
		MethodParameters = methodParameters ?? [];
	}

	public Type? StaticSourceType { get; }

	public string MemberName { get; }

	public object[] MethodParameters { get; }
}

/// <summary>
/// An explicit sort position of a property that the property grid sorts by itself; a property editor that
/// finds it keeps the grid's own sorting.
/// </summary>
[AttributeUsage( AttributeTargets.Property, AllowMultiple = false )]
public class PropertySortOrderAttribute : Attribute
{
	public PropertySortOrderAttribute( int sortOrder )
	{
		SortOrder = sortOrder;
	}

	public int SortOrder { get; }
}
