using System.ComponentModel;

namespace VALSALOR.Tools.OrderedPropertyGrid;

/// <summary>
/// The position of a property in an ordered property list: lower comes first.
/// </summary>
[AttributeUsage( AttributeTargets.Property, AllowMultiple = false )]
public class PropertyOrderAttribute : Attribute
{
	public PropertyOrderAttribute( int order )
	{
		Order = order;
	}

	public int Order { get; }
}

/// <summary>
/// A type converter whose property list is sorted by PropertyOrderAttribute, then by name. Properties without
/// the attribute count as order 0. Example: Name [PropertyOrder(2)], Id [PropertyOrder(1)] and Comment give
/// Comment, Id, Name.
/// </summary>
public class PropertySorter : ExpandableObjectConverter
{
	public override PropertyDescriptorCollection GetProperties( ITypeDescriptorContext? context, object value, Attribute[]? attributes )
	{
		var properties = TypeDescriptor.GetProperties( value, attributes );

		var orderedNames = properties
			.OfType<PropertyDescriptor>()
			.OrderBy( x => ( x.Attributes[ typeof( PropertyOrderAttribute ) ] as PropertyOrderAttribute )?.Order ?? 0 )
			.ThenBy( x => x.Name, StringComparer.Ordinal )
			.Select( x => x.Name )
			.ToArray();

		return properties.Sort( orderedNames );
	}
}
