namespace Battle.Manager
{
    /// <summary>
    /// None is the neutral start value, seen by subscribers before the first real state.
    /// </summary>
    public enum GameState
    {
        None = 0,
        MenuConnected,
        BattleSession,
        Spectator,
        Disconnected,
        Gameplay,
        Death,
        Victory
    }
}
