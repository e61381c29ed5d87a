/*
 * Compares two collections without regard to order. It first checks for the same reference, then
 * null, then count.
 */
namespace VoiceHotKey.Extensions;

public static class CollectionEx
{
    public static bool HaveSameElements<T>(this ICollection<T> collection1, ICollection<T> collection2)
    {
        if (ReferenceEquals(collection1, collection2)) return true;
        if (collection1 == null || collection2 == null) return false;
        if (collection1.Count != collection2.Count) return false;

        // Under 30 elements each item of the first is looked up with Contains. Larger inputs are
        // sorted instead, so T must be comparable by the default comparer.
        if (collection1.Count < 30)
        {
            foreach (T item in collection1)
            {
                if (!collection2.Contains(item)) return false;
            }

            return true;
        }
        else
        {
            List<T> list1 = collection1.OrderBy(x => x).ToList();
            List<T> list2 = collection2.OrderBy(x => x).ToList();
            return list1.SequenceEqual(list2);
        }
    }
}
