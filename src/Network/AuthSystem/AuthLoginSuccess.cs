/*
 * Packet type carrying a player id and a session id, with no read or process logic.
 */
using System;

namespace Network.AuthSystem
{
    [Obsolete]
    public class AuthLoginSuccess: Packet
    {
        public int playerId;

        public int sessionId;
    }
}
