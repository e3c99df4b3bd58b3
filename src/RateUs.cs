/*
 * Loads the DoNotRate preference into a flag, unless the flag is already set or the session is
 * marked to forget.
 */
using UnityEngine;

public class RateUs
{
    private static bool doNotRate = false;
    private static bool forgetThisSession = false;

    public static void Check()
    {
        if (forgetThisSession)
            return;
        if (doNotRate)
            return;

        doNotRate = PlayerPrefs.GetInt("DoNotRate", 0) == 1;
    }

}
