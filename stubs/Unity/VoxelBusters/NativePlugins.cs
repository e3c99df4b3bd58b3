// Stand-in for VoxelBusters Native Plugins: the TwitterSession type and NPBinding.Utility.OpenStoreLink (printed).
namespace VoxelBusters.NativePlugins
{
    public class TwitterSession
    {
        public string UserName { get; internal set; }
        public string UserID { get; internal set; }
        public string AuthToken { get; internal set; }
        public string AuthTokenSecret { get; internal set; }
    }

    public class Utility
    {
        public void OpenStoreLink(string applicationID)
        {
            System.Console.WriteLine("OpenStoreLink: " + applicationID);
        }
    }
}

public static class NPBinding
{
    public static VoxelBusters.NativePlugins.Utility Utility { get; } = new VoxelBusters.NativePlugins.Utility();
}
