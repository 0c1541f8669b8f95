using System;

namespace LanroRen.Helpers
{
    /// <summary>
    /// Fehler bei der Kommunikation mit dem Server.
    /// </summary>
    public class ServerCommunicationException : Exception
    {
        /// <summary>
        /// ExceptionHelper shows this type with its own title and a server-connection lead
        /// sentence.
        /// </summary>
        public ServerCommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
