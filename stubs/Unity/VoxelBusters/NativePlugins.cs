// Stand-in for VoxelBusters Native Plugins: Twitter sign-in of a local user from TW_USER_ID / TW_USER_NAME (none set = cancelled), NPBinding.Utility.OpenStoreLink (printed).
namespace VoxelBusters.NativePlugins
{
    public class TwitterSession
    {
        public string UserName { get; internal set; }
        public string UserID { get; internal set; }
        public string AuthToken { get; internal set; }
        public string AuthTokenSecret { get; internal set; }
    }

    public delegate void TwitterLoginCompletion(TwitterSession session, string error);

    public class Twitter
    {
        public void Login(TwitterLoginCompletion onCompletion)
        {
            var userId = System.Environment.GetEnvironmentVariable("TW_USER_ID");
            if (string.IsNullOrEmpty(userId))
            {
                onCompletion(null, "cancelled");
                return;
            }
            onCompletion(new TwitterSession
            {
                UserID = userId,
                UserName = System.Environment.GetEnvironmentVariable("TW_USER_NAME") ?? string.Empty,
                AuthToken = "tw-token-" + userId,
                AuthTokenSecret = "tw-secret-" + userId
            }, null);
        }
    }

    public class Utility
    {
        public void OpenStoreLink(string applicationID)
        {
            // Only prints the ID; the Native Plugins call opens the app's store page.
            System.Console.WriteLine("OpenStoreLink: " + applicationID);
        }
    }
}

public static class NPBinding
{
    public static VoxelBusters.NativePlugins.Twitter Twitter { get; } = new VoxelBusters.NativePlugins.Twitter();
    public static VoxelBusters.NativePlugins.Utility Utility { get; } = new VoxelBusters.NativePlugins.Utility();
}
