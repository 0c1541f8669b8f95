/*
 * Rebuilds a CheckResult from the extras that DroidBackgroundService broadcasts, passes it to the
 * Forms UI and then stops the background service.
 */
using Android.Content;
using LanroRen.Utilites;

namespace LanroRen.Droid.Backgrounding
{
    /// <summary>
    ///     Empfängt das Ergebnis des Hintergrunddienstes, solange die App im Vordergrund ist.
    /// </summary>
    public class BackgroundTaskBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // The extra keys must match the ones DroidBackgroundService writes. A missing flag
            // reads as false, a missing message reads as null, and TransferStatus is not carried
            // at all.
            var ergebnis = new CheckResult()
            {
                CheckIsOK = intent.GetBooleanExtra("broadcast_checkisok", false),
                ConfigurationUpdateNeeded = intent.GetBooleanExtra("broadcast_configupdateisneeded", false),
                Message = intent.GetStringExtra("broadcast_message")
            };

            DroidBackgroundService.CallBackgroundTaskResult(ergebnis);
            MainActivity.StopBackgroundService();
        }
    }
}
