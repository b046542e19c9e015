// Stand-in for the framework's object extension and entity interfaces: extra properties on an
// object, copying them to another object, and the concurrency stamp.
using System.Collections.Generic;
using Volo.Abp.Data;

namespace Volo.Abp.Data
{
    public interface IHasExtraProperties
    {
        Dictionary<string, object> ExtraProperties { get; }
    }
}

namespace Volo.Abp.Domain.Entities
{
    public interface IHasConcurrencyStamp
    {
        string ConcurrencyStamp { get; set; }
    }
}

namespace Volo.Abp.ObjectExtending
{
    public class ExtensibleObject : IHasExtraProperties
    {
        public Dictionary<string, object> ExtraProperties { get; protected set; } = new();
    }

    public static class HasExtraPropertiesObjectExtendingExtensions
    {
        /// <summary>Copies every extra property of <paramref name="source"/> onto <paramref name="destination"/>.</summary>
        public static void MapExtraPropertiesTo<TSource, TDestination>(this TSource source, TDestination destination)
            where TSource : IHasExtraProperties
            where TDestination : IHasExtraProperties
        {
            foreach (var property in source.ExtraProperties)
            {
                destination.ExtraProperties[property.Key] = property.Value;
            }
        }
    }
}
