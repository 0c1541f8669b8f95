/*
 * Started service that runs MainActivity.RunBackgroundTask off the UI thread and announces the
 * outcome as an ErgebnisAction broadcast with three extras. BackgroundTaskBroadcastReceiver reads
 * those extras back and calls CallBackgroundTaskResult. That method forwards only the
 * configuration-update flag to Forms subscribers through MessagingCenter.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using LanroRen.Utilites;
using Xamarin.Forms;

namespace LanroRen.Droid.Backgrounding
{
    /// <summary>
    ///     Führt die Übertragung (MainActivity.RunBackgroundTask) im Hintergrund aus und meldet das Ergebnis per Broadcast.
    /// </summary>
    [Service]
    public class DroidBackgroundService : Service
    {
        public const string StartAction = "LanroRen.action.START_SERVICE";
        public const string ErgebnisAction = "LanroRen.Notification.Action.BackgroundTask";

        /// <summary>
        /// Binding is not supported, so the service is used only through start intents.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // A null intent, or an intent with any other action, does no work.
            if (intent != null && intent.Action == StartAction)
            {
                Task.Run(async () =>
                {
                    CheckResult ergebnis;
                    try
                    {
                        ergebnis = await MainActivity.RunBackgroundTask();
                    }
                    catch (Exception ex)
                    {
                        // A thrown exception becomes a failed result that carries the exception
                        // message, so a broadcast goes out in every case.
                        ergebnis = new CheckResult() { CheckIsOK = false, Message = ex.Message };
                    }

                    // These extra keys are the contract with BackgroundTaskBroadcastReceiver;
                    // renaming one on either side silently yields default values there.
                    var broadcast = new Intent(ErgebnisAction);
                    broadcast.PutExtra("broadcast_checkisok", ergebnis.CheckIsOK);
                    broadcast.PutExtra("broadcast_configupdateisneeded", ergebnis.ConfigurationUpdateNeeded);
                    broadcast.PutExtra("broadcast_message", ergebnis.Message);
                    SendBroadcast(broadcast);
                });
            }
            // NotSticky means that if Android kills the process, the service is not recreated just
            // to resume this work.
            return StartCommandResult.NotSticky;
        }

        /// <summary>
        ///     Gibt das Ergebnis an die Oberfläche weiter (die Kontrollen-Liste wartet auf "DisplayTransferyCheckResult").
        /// </summary>
        public static void CallBackgroundTaskResult(CheckResult ergebnis)
        {
            // Subscribers update the UI, so the send is moved to the main thread. Only
            // ConfigurationUpdateNeeded reaches them, with Application.Current as a sender typed
            // as object.
            Device.BeginInvokeOnMainThread(() =>
                MessagingCenter.Send<object, bool>(Xamarin.Forms.Application.Current, KontrolleTransferHelper.TransferCheckResultMessageKey, ergebnis.ConfigurationUpdateNeeded));
        }
    }
}
