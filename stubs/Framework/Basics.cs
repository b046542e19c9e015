// Stand-in for small framework pieces the module calls: dependency markers, GUID generation,
// string and collection extensions, the user-friendly exception and the object mapper (on Mapster).
using System;
using Mapster;

namespace Volo.Abp.DependencyInjection
{
    public interface ITransientDependency
    {
    }

    public interface IScopedDependency
    {
    }

    public interface ISingletonDependency
    {
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class SimpleGuidGenerator : IGuidGenerator
    {
        public Guid Create() => Guid.NewGuid();
    }
}

namespace Volo.Abp
{
    /// <summary>An error whose message is meant for the user; the pages show it as it is.</summary>
    public class UserFriendlyException : Exception
    {
        public UserFriendlyException(string message) : base(message)
        {
        }
    }
}

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
    }

    /// <summary>Maps with Mapster: same-name members by convention, plus what the module's config adds.</summary>
    public class MapsterObjectMapper : IObjectMapper
    {
        private readonly TypeAdapterConfig _config;

        public MapsterObjectMapper(TypeAdapterConfig config)
        {
            _config = config;
        }

        public TDestination Map<TSource, TDestination>(TSource source) => source.Adapt<TSource, TDestination>(_config);
    }
}

namespace System
{
    public static class AbpStringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string str) => string.IsNullOrWhiteSpace(str);

        public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);
    }
}

namespace System.Collections.Generic
{
    public static class AbpCollectionExtensions
    {
        /// <summary>Removes every item that matches <paramref name="predicate"/> and returns them.</summary>
        public static IList<T> RemoveAll<T>(this ICollection<T> source, Func<T, bool> predicate)
        {
            var items = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(source, predicate));
            foreach (var item in items)
            {
                source.Remove(item);
            }

            return items;
        }
    }
}
