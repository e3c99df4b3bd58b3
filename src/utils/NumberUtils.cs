/*
 * Formats a large count with two decimals and a K, M or G suffix.
 */
using UnityEngine;

namespace utils
{
  public class NumberUtils
  {
    public static string FormatBigExp(long num)
    {
      // The number is divided by 1000 first, and then divided again by 1000 for K. For example,
      // 1,234,567 becomes 1234, then 123, then 1.23, giving "1.23K".
      num = num / 1000;
      if (num < 500000)
      {
        return string.Format("{0:F2}K", num / 10L / 100f);
      }
      if (num < 500000000)
      {
        return string.Format("{0:F2}M", num / 10_000L / 100f);
      }
      else
      {
        return string.Format("{0:F2}G", num / 10_000_000L / 100f);
      }
    }
  }
}
