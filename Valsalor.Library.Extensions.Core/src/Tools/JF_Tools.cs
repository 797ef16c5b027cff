using System.Reflection;

namespace VALSALOR.Tools;

public static partial class JF_Tools
{
	/// <summary>
	/// Deep copy through the fields: every object reachable from the source is copied once (shared references
	/// and cycles stay shared and cyclic in the copy). Strings, primitives, enums and reflection objects are
	/// taken over as they are; delegates (event subscriptions) are not copied and stay null. Needs no
	/// parameterless constructor and no public setters.
	/// </summary>
	public static object? CloneObject( object? source )
	{
		return source == null ? null : CloneValue( source, new Dictionary<object, object>( ReferenceEqualityComparer.Instance ) );
	}

	private static readonly MethodInfo MemberwiseCloneMethod =
		typeof( object ).GetMethod( "MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic )!;

	private static bool IsTakenOverAsIs( Type type )
	{
		return type.IsPrimitive || type.IsEnum || type.IsPointer || type == typeof( string ) || type == typeof( decimal ) ||
			type == typeof( DateTime ) || type == typeof( DateTimeOffset ) || type == typeof( TimeSpan ) || type == typeof( Guid ) ||
			typeof( MemberInfo ).IsAssignableFrom( type ) || typeof( Assembly ).IsAssignableFrom( type );
	}

	private static object? CloneValue( object? value, Dictionary<object, object> clones )
	{
		if ( value == null )
			return null;

		var type = value.GetType();
		if ( IsTakenOverAsIs( type ) )
			return value;

		if ( value is Delegate )
			return null;

		// A boxed struct is copied anew each time; a reference is copied once.
		if ( !type.IsValueType && clones.TryGetValue( value, out var existing ) )
			return existing;

		if ( value is Array array )
		{
			var arrayClone = (Array)array.Clone();
			clones[ value ] = arrayClone;
			if ( !IsTakenOverAsIs( type.GetElementType()! ) )
			{
				foreach ( var index in EnumerateIndices( array ) )
					arrayClone.SetValue( CloneValue( array.GetValue( index ), clones ), index );
			}

			return arrayClone;
		}

		var clone = MemberwiseCloneMethod.Invoke( value, null )!;
		if ( !type.IsValueType )
			clones[ value ] = clone;

		for ( var currentType = type; currentType != null; currentType = currentType.BaseType )
		{
			foreach ( var field in currentType.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
			{
				if ( IsTakenOverAsIs( field.FieldType ) )
					continue;

				field.SetValue( clone, CloneValue( field.GetValue( value ), clones ) );
			}
		}

		return clone;
	}

	private static IEnumerable<int[]> EnumerateIndices( Array array )
	{
		if ( array.Length == 0 )
			yield break;

		var index = new int[ array.Rank ];
		for ( var dimension = 0; dimension < array.Rank; dimension++ )
			index[ dimension ] = array.GetLowerBound( dimension );

		while ( true )
		{
			yield return (int[])index.Clone();

			var dimensionToStep = array.Rank - 1;
			while ( dimensionToStep >= 0 )
			{
				if ( index[ dimensionToStep ] < array.GetUpperBound( dimensionToStep ) )
				{
					index[ dimensionToStep ]++;
					break;
				}

				index[ dimensionToStep ] = array.GetLowerBound( dimensionToStep );
				dimensionToStep--;
			}

			if ( dimensionToStep < 0 )
				yield break;
		}
	}
}
