/*
 * Gives the current Unix time in seconds and formats a count of seconds as a short duration
 * showing at most its two largest units.
 */
using System;
using UnityEngine;

public static class TimeUtils
{
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static int GetGMTInSec() => (int)(DateTime.UtcNow - UnixEpoch).TotalSeconds;

    public static string ConvertSecondsToString(int sec)
    {
        // Integer division already floors non-negative input, and each step subtracts its share.
        // Example: 90061 gives 1 day, 1 hour, 1 minute and 1 second, returned as "1d 1h".
        int days = Mathf.FloorToInt(sec / 86400);
        sec -= days * 24 * 3600;
        
        int hours = Mathf.FloorToInt(sec / 3600);
        sec -= hours * 3600;
        
        int minutes = Mathf.FloorToInt(sec / 60);
        sec -= minutes * 60;

        if (days > 0)
        {
            return $"{days}d {hours}h";
        }

        if (hours > 0)
        {
            return $"{hours}h {minutes}m";
        }
        
        if (minutes > 0)
        {
            return $"{minutes}m";
        }

        // Reached only below one minute: 45 gives "45s" and 0 gives "0s".
        return $"{sec}s";
    }
}
