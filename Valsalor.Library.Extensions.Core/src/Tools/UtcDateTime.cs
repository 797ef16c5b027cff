using System.Globalization;

namespace VALSALOR.Tools;

/// <summary>
/// A DateTime that is always UTC. A local time is converted on the way in, an unspecified one is
/// taken as UTC. ToString writes the round-trip form that TryParse reads back.
/// </summary>
public readonly record struct UtcDateTime : IComparable<UtcDateTime>
{
	private readonly DateTime value;

	public UtcDateTime( DateTime value )
	{
		this.value = value.Kind == DateTimeKind.Local
			? value.ToUniversalTime()
			: DateTime.SpecifyKind( value, DateTimeKind.Utc );
	}

	public DateTime Value => DateTime.SpecifyKind( value, DateTimeKind.Utc );

	public static UtcDateTime Now => new( DateTime.UtcNow );

	public static UtcDateTime MinValue => new( DateTime.MinValue );

	/// <summary>
	/// Reads any invariant date form; text without a zone is taken as UTC.
	/// </summary>
	public static bool TryParse( string? text, out UtcDateTime result )
	{
		if ( DateTime.TryParse( text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime parsed ) )
		{
			result = new UtcDateTime( parsed );

			return true;
		}

		result = MinValue;

		return false;
	}

	public int CompareTo( UtcDateTime other ) => value.CompareTo( other.value );

	public override string ToString() => Value.ToString( "o", CultureInfo.InvariantCulture );

	public static implicit operator UtcDateTime( DateTime dateTime ) => new( dateTime );

	public static implicit operator DateTime( UtcDateTime utcDateTime ) => utcDateTime.Value;
}
