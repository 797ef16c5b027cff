using System.Collections;
using System.Reflection;

namespace Valsalor.Library.Extensions.Core;

public static class ReflectionExtensions
{
	/// <summary>
	/// Name of the attribute that marks a property <see cref="CopyPropertiesTo{T}"/> leaves out.
	/// It is matched by type name, so the attribute may be declared in any assembly.
	/// </summary>
	public const string IgnoreOnCopyAttributeName = "IgnoreOnCopyAttribute";

	public static IEnumerable<TAttribute> GetAttributes<TAttribute>( this MemberInfo member, bool inherit = true ) where TAttribute : Attribute
	{
		return member.GetCustomAttributes<TAttribute>( inherit );
	}

	public static bool HasAttribute<TAttribute>( this MemberInfo member, bool inherit = true ) where TAttribute : Attribute
	{
		return member.IsDefined( typeof( TAttribute ), inherit );
	}

	/// <summary>
	/// True when the type is, derives from or implements TBase.
	/// </summary>
	public static bool IsImplementationOf<TBase>( this Type type ) => type.IsImplementationOf( typeof( TBase ) );

	public static bool IsImplementationOf( this Type type, Type baseType ) => baseType.IsAssignableFrom( type );

	/// <summary>
	/// List&lt;type&gt;.
	/// </summary>
	public static Type GenerateGenericListType( this Type elementType ) => typeof( List<> ).MakeGenericType( elementType );

	/// <summary>
	/// The element type of an array or of the first IEnumerable&lt;T&gt; the collection
	/// implements; object for an untyped collection.
	/// </summary>
	public static Type GetElementType( this IEnumerable enumerable )
	{
		Type type = enumerable.GetType();

		return type.GetElementType()
			?? type.GetInterfaces().FirstOrDefault( x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof( IEnumerable<> ) )?.GetGenericArguments()[ 0 ]
			?? typeof( object );
	}

	/// <summary>
	/// Copies every public readable and writable property (no indexers) from source to target,
	/// except those marked with an attribute named <see cref="IgnoreOnCopyAttributeName"/>.
	/// </summary>
	public static void CopyPropertiesTo<T>( this T source, T target )
	{
		IEnumerable<PropertyInfo> properties = source!.GetType()
			.GetProperties( BindingFlags.Instance | BindingFlags.Public )
			.Where( x => x.GetGetMethod() != null && x.GetSetMethod() != null && x.GetIndexParameters().Length == 0 )
			.Where( x => !x.GetCustomAttributes( true ).Any( a => a.GetType().Name == IgnoreOnCopyAttributeName ) );

		foreach ( PropertyInfo property in properties )
			property.SetValue( target, property.GetValue( source ) );
	}

	/// <summary>
	/// Text of an embedded resource of the type's assembly, by full manifest name or by name
	/// relative to the type's namespace; null when there is no such resource.
	/// </summary>
	public static string? GetEmbeddedResourceString( this Type type, string name )
	{
		using Stream? stream = type.Assembly.GetManifestResourceStream( name ) ?? type.Assembly.GetManifestResourceStream( type, name );

		if ( stream == null )
			return null;

		using var reader = new StreamReader( stream, detectEncodingFromByteOrderMarks: true );

		return reader.ReadToEnd();
	}
}
