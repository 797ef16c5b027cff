// Stand-in for SimdLinq (Cysharp): the MinMax and Average extensions that PLMPerformanceAnalytics.Data calls,
// computed with plain loops instead of SIMD.
namespace SimdLinq;

public static class SimdLinqExtensions
{
    public static (float Min, float Max) MinMax(this List<float> source) => MinMax(System.Runtime.InteropServices.CollectionsMarshal.AsSpan(source));

    public static (float Min, float Max) MinMax(this Span<float> source)
    {
        if (source.Length == 0)
            throw new InvalidOperationException("Sequence contains no elements");

        float min = source[0], max = source[0];
        foreach (float value in source)
        {
            if (value < min) min = value;
            if (value > max) max = value;
        }
        return (min, max);
    }

    public static float Average(this Span<float> source)
    {
        if (source.Length == 0)
            throw new InvalidOperationException("Sequence contains no elements");

        double sum = 0;
        foreach (float value in source)
            sum += value;
        return (float)(sum / source.Length);
    }
}
