namespace Valsalor.Library.Extensions.Core;

public static class ComparableExtensions
{
	/// <summary>
	/// The value clamped into [min, max].
	/// </summary>
	public static T LimitedTo<T>( this T value, T min, T max ) where T : IComparable<T>
	{
		T limited = value.LimitedToMin( min );

		return limited.CompareTo( max ) > 0 ? max : limited;
	}

	public static T LimitedToMin<T>( this T value, T min ) where T : IComparable<T>
	{
		return value.CompareTo( min ) < 0 ? min : value;
	}

	/// <summary>
	/// True when the value lies between the limits; with includeLimits false the limits
	/// themselves are outside.
	/// </summary>
	public static bool IsBetween<T>( this T value, T min, T max, bool includeLimits = true ) where T : IComparable<T>
	{
		return includeLimits
			? value.CompareTo( min ) >= 0 && value.CompareTo( max ) <= 0
			: value.CompareTo( min ) > 0 && value.CompareTo( max ) < 0;
	}
}
