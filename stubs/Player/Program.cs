// The engine's player: hands the game's assembly to the engine stand-in, which runs it with console commands.
internal static class Program
{
    private static void Main()
    {
        UnityEngine.PlayerHost.Run(typeof(App).Assembly);
    }
}
