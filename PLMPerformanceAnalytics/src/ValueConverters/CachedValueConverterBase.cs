/*
 * Lets a converter compute each output once per cache key and then reuse it. Convert turns each
 * non-null input into a key through GetCacheKey and looks it up in a thread-safe dictionary,
 * calling ConvertImpl only on a miss. Each converter instance owns its own dictionary. A lazily
 * created shared instance backs ConvertStatic, so code can convert without declaring a converter.
 */
namespace PLMPerformanceAnalytics.ValueConverters
{
    using System;
    using System.Collections.Concurrent;
    using Catel.MVVM.Converters;

    public abstract class CachedValueConverterBase<TImplementation, TInput, TOutput, TCacheKey> : ValueConverterBase<TInput>
        where TImplementation : CachedValueConverterBase<TImplementation, TInput, TOutput, TCacheKey>, new()
    {
        private readonly ConcurrentDictionary<TCacheKey, TOutput> cache = new ConcurrentDictionary<TCacheKey, TOutput>();

        private static TImplementation instance = null;

        protected CachedValueConverterBase()
        {
        }

        public TOutput DefaultResult { get; set; } = default;

        protected static TImplementation Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TImplementation();
                }

                return instance;
            }
        }

        protected static TOutput ConvertStatic(TInput value, Type targetType, object parameter)
        {
            var result = Instance.Convert(value, targetType, parameter);
            // A null result, or one of another type, fails the is check and comes back as
            // default(TOutput).
            if (!(result is TOutput))
            {
                return default;
            }

            return (TOutput)result;
        }

        protected override sealed object Convert(TInput value, Type targetType, object parameter)
        {
            if (value == null)
            {
                return default;
            }

            // Inputs that give the same key share one cached output, so the key must cover
            // everything ConvertImpl depends on, including targetType and parameter when they
            // affect the result.
            var cacheKey = this.GetCacheKey(value, targetType, parameter);
            var instance = this;
            // When threads race on a new key, GetOrAdd may run the factory more than once, but
            // only one result is stored. The tuple argument passes the inputs to the factory
            // without a capturing closure.
            return this.cache.GetOrAdd(
                cacheKey,
                (key, args) => args.Item1.ConvertImpl(args.Item2, args.Item3, args.Item4),
                (instance, value, targetType, parameter));
        }

        protected abstract TCacheKey GetCacheKey(TInput value, Type targetType, object parameter);

        protected abstract TOutput ConvertImpl(TInput value, Type targetType, object parameter);
    }
}
