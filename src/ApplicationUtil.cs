/*
 * Reports the runtime platform, always Android whatever device actually runs.
 */
using UnityEngine;

public class ApplicationUtil
{
    public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
}
