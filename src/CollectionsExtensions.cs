/*
 * Generic helpers for dictionaries and arrays, used as extension methods.
 */
using System.Collections.Generic;

public static class CollectionsExtensions
{
  /// <summary>
  /// The def factory is called only when the key is missing, and its result is stored before being
  /// returned.
  /// </summary>
  public static V GetOrUpdate<K, V>(this IDictionary<K, V> dict, K key, System.Func<V> def)
  {
    if (!dict.ContainsKey(key))
      dict.Add(key, def());

    return dict[key];
  }

  public static bool IsEmpty<K, V>(this IDictionary<K, V> dict)
  {
    return dict.Count == 0;
  }

  public static V GetOrDefault<K, V>(this IDictionary<K, V> dict, K key, V def = default)
  {
    return dict.ContainsKey(key) ? dict[key] : def;
  }

  /// <summary>
  /// Builds a new array one slot longer, so the input array is left unchanged. For example, [1,2]
  /// with 3 gives [1,2,3].
  /// </summary>
  public static T[] Append<T>(this T[] arr, T elem)
  {
    var res = new T[arr.Length + 1];
    System.Array.Copy(arr, res, arr.Length);
    res[res.Length - 1] = elem;
    return res;
  }

  /// <summary>
  /// A linear scan that returns the first key in enumeration order whose value matches. An empty
  /// dictionary or no match returns def.
  /// </summary>
  public static K GetKeyOfValue<K, V>(this IDictionary<K, V> dict, V value, K def)
  {
    var res = def;

    foreach (var kvp in dict)
      if (kvp.Value.Equals(value))
      {
        res = kvp.Key;
        break;
      }

    return res;
  }
}
