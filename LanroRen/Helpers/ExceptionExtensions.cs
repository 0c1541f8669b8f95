/*
 * Reports exceptions either to a log stream or to the user. ToLogUnhandledException writes a
 * timestamped entry to a stream obtained from the platform IDateiHelfer service and swallows any
 * failure of its own. Every DisplayErrorMessage overload forwards to the three-argument form. That
 * form builds a title and a body, either from GetExceptionMessageStack or from a caller template
 * filled by Utils.SaveFormat, and shows them on the current main page. When there is no main page,
 * the exception is rethrown with its original stack trace.
 */
using System;
using System.Collections;
using System.IO;
using LanroRen.Data.Interfaces;
using LanroRen.Utilites.Extensions;
using Xamarin.Forms;
using System.Text;

namespace LanroRen.Helpers
{
    /// <summary>
    /// Cross-platform Exception Handling Overrides for Xamarin Forms
    /// Code-Beispiel Exceptions (Android)
    /// https://github.com/Microsoft/azure-mobile-apps-demos/blob/master/ToDoList/ToDoListHybridApp-Xamarin.Droid/GlobalExceptionHandler.cs
    /// </summary>
    public static class ExceptionHelper
    {
        private static string FilePath
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// In diese Methode einen Breakpoint reinsetzen, um alle unbehandelte Exceptions aufzufangen.
        /// </summary>
        /// <param name="exception">Exception Details</param>
        public static void ToLogUnhandledException(this Exception exception)
        {
            try
            {
                // The stack trace is used when present, otherwise the full ToString, so an
                // exception that was never thrown still logs its type and message.
                var message = string.Format("Time: {0}\r\nError: Unhandled Exception\r\n{1}\n\n",
                    DateTime.Now, string.IsNullOrEmpty(exception.StackTrace) ? exception.ToString() : exception.StackTrace);

                // Disposing the StreamWriter at the end of the using block also closes the stream
                // it wraps.
                using (var writer = new StreamWriter(DependencyService.Get<IDateiHelfer>().StreamErstellen(FilePath), Encoding.UTF8))
                {
                    writer.Write(message);
                }
            }
            catch (Exception)
            {
                // just suppress any error logging exceptions
            }
        }

        public static void DisplayErrorMessage(Exception ex)
        {
            DisplayErrorMessage(null, ex, null);
        }

        public static void DisplayErrorMessage(String title, Exception ex)
        {
            DisplayErrorMessage(title, ex, null);
        }

        public static void DisplayErrorMessage(Exception ex, String friendlyTextTemplate)
        {
            DisplayErrorMessage(null, ex, friendlyTextTemplate);
        }

        public static void DisplayErrorMessage(String title, Exception ex, String friendlyTextTemplate)
        {
            string cancel = "OK";
            // The default title applies only when title is null; an empty string is kept as given.
            string exceptionTitle = title == null ? "Error in " + ex.Source : title;
            string friendlyText = "";

            if (friendlyTextTemplate == null)
            {
                friendlyText = String.Format("Meldungen:\n{0}", GetExceptionMessageStack(ex));
            }
            else
            {
                // The template receives ex.Message as {0} and ex.Source as {1}, so "Failed: {0}"
                // becomes "Failed: " followed by the message.
                friendlyText = Utils.SaveFormat(friendlyTextTemplate, ex.Message, ex.Source);
            }

            // This check runs after the template step, so it overrides any caller-supplied title
            // and prefixes the text already built.
            if (ex is ServerCommunicationException)
            {
                friendlyText = "Die Serververbindung hat einen Fehler verursacht." + Environment.NewLine + Environment.NewLine + friendlyText;
                exceptionTitle = "Verbindung zum Server fehlgeschlagen";
            }

            if (Application.Current?.MainPage != null)
            {
                // DisplayAlert is not awaited, so this method returns before the user closes the
                // dialog.
                Application.Current.MainPage.DisplayAlert(exceptionTitle, friendlyText, cancel);
            }
            else
            {
                // ExceptionDispatchInfo rethrows without resetting the exception's stack trace to
                // this line.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
            }
        }

        /// <summary>
        /// Walks the InnerException chain and indents each level's message two spaces deeper; for
        /// outer "A", inner "a" and innermost "B", the output is "A" followed by "B" indented four
        /// spaces. Data entries are listed under their level with a fixed indent.
        /// </summary>
        private static string GetExceptionMessageStack(Exception exc)
        {
            StringBuilder sb = new StringBuilder();
            String sPreceding = "";
            String previousMessage = "";

            while (exc != null)
            {
                // The comparison is only with the last printed message, so a repeated message
                // further down the chain is printed again.
                if (!previousMessage.Equals(exc.Message, StringComparison.OrdinalIgnoreCase))
                {
                    sb.AppendLine(sPreceding + exc.Message);
                    previousMessage = exc.Message;
                }

                if (exc.Data.Count > 0)
                {
                    sb.AppendLine("  Extra details:");

                    foreach (DictionaryEntry de in exc.Data)
                    {
                        // The quoted key is left-aligned and padded on the right to 20 characters,
                        // so the values line up for short keys.
                        sb.AppendFormat("    Key: {0,-20}      Value: {1}",
                            "'" + de.Key.ToString() + "'", de.Value);
                        sb.AppendLine();
                    }
                }

                exc = exc.InnerException;
                sPreceding += "  ";
            }

            return sb.ToString();
        }
    }
}
