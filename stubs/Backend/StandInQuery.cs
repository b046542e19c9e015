// Stand-in back-end helpers: sorting by a sorting string ("Name", "Name DESC", "Name asc, Slug desc")
// and paging by skip/max count, as the real back-end does for every list.
using System;
using System.Collections.Generic;
using System.Linq;
using Volo.Abp;

namespace Stubs.Backend;

public static class StandInQuery
{
    public static IEnumerable<T> SortBy<T>(this IEnumerable<T> items, string sorting, string defaultSorting)
    {
        if (string.IsNullOrWhiteSpace(sorting))
        {
            sorting = defaultSorting;
        }

        IOrderedEnumerable<T> ordered = null;
        foreach (var part in sorting.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var property = typeof(T).GetProperty(words[0], System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase)
                           ?? throw new UserFriendlyException("Unknown sorting: " + words[0]);
            // Only "desc", in any letter case, sorts descending here; any other second word, such
            // as "descending", sorts ascending, unlike the dynamic LINQ sorting ABP repositories
            // use, which also accepts "descending".
            var descending = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
            Func<T, object> key = item => property.GetValue(item);
            var comparer = Comparer<object>.Create((a, b) => a is string x && b is string y
                ? string.Compare(x, y, StringComparison.OrdinalIgnoreCase)
                : Comparer<object>.Default.Compare(a, b));
            ordered = ordered == null
                ? descending ? items.OrderByDescending(key, comparer) : items.OrderBy(key, comparer)
                : descending ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer);
        }

        return ordered ?? items;
    }

    public static List<T> PageBy<T>(this IEnumerable<T> items, int skipCount, int maxResultCount)
    {
        return items.Skip(skipCount).Take(maxResultCount).ToList();
    }

    /// <summary>Refuses a blank required value with an error the page shows.</summary>
    public static void Required(string value, string name)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new UserFriendlyException($"The {name} field is required.");
        }
    }
}
