using System;

namespace LanroRen.Helpers
{
    /// <summary>
    ///     Meldet einen Fehler: schreibt ihn ins Fehlerprotokoll und zeigt ihn an.
    /// </summary>
    public static class xLogger
    {
        /// <summary>
        /// Logs first, then shows the alert. When there is no main page, the display step rethrows
        /// the exception.
        /// </summary>
        public static void Report(Exception exception)
        {
            exception.ToLogUnhandledException();
            ExceptionHelper.DisplayErrorMessage(exception);
        }
    }
}
