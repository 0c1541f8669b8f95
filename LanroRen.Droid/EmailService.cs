/*
 * Builds a debug e-mail with file attachments through an Android share chooser. Each CreateEmail
 * overload writes its content as files in the root of external storage, makes them readable by
 * everyone and collects file URIs for them. sendMail then adds an HTML body with the app version
 * and with the service URL and username read through CredentialsService. It starts an
 * ActionSendMultiple intent inside a chooser.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Text;
using Java.IO;
using Newtonsoft.Json;
using LanroRen.Models;
using LanroRen.Utilites.EmailService.Interfaces;
using LanroRen.Helpers;
using File = Java.IO.File;
using Console = System.Console;

[assembly: Xamarin.Forms.Dependency(typeof(LanroRen.Droid.EmailService))]
namespace LanroRen.Droid
{
    public class EmailService : IEmailService
    {
        /// <summary>
        /// Always attaches exactly two files, json.json and jsonExtended.json, which overwrite
        /// earlier files of the same names. Each list is written as indented JSON.
        /// </summary>
        public void CreateEmail(List<string> emailAddresses, List<KontrolleModel> jsonAttachment, List<KontrolleModel> jsonAttachmentExtendet)
        {
            IList<IParcelable> uris = new List<IParcelable>();

            string jsonfilepath = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "json.json");
            System.IO.File.WriteAllText(jsonfilepath, JsonConvert.SerializeObject(jsonAttachment, Newtonsoft.Json.Formatting.Indented));
            File jsonfile = new File(jsonfilepath);
            jsonfile.SetReadable(true, false);

            Android.Net.Uri jsonUri = Android.Net.Uri.FromFile(jsonfile);

            string jsonfilepathExtended = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "jsonExtended.json");
            System.IO.File.WriteAllText(jsonfilepathExtended, JsonConvert.SerializeObject(jsonAttachmentExtendet, Newtonsoft.Json.Formatting.Indented));
            File jsonfileExtended = new File(jsonfilepathExtended);
            jsonfileExtended.SetReadable(true, false);

            Android.Net.Uri jsonUriExtended = Android.Net.Uri.FromFile(jsonfileExtended);

            uris.Add(jsonUri);
            uris.Add(jsonUriExtended);

            sendMail(emailAddresses, uris);
        }

        /// <summary>
        /// Each backup's Bezeichnung is the file name and its Json is written as is. Two backups
        /// with the same name leave one file, attached twice, and with no backups the mail has no
        /// attachments.
        /// </summary>
        public void CreateEmail(List<string> emailAddresses, params LocalBackupModel[] attachments)
        {
            IList<IParcelable> uris = new List<IParcelable>();

            foreach (var item in attachments)
            {
                string jsonfilepath = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, item.Bezeichnung);
                System.IO.File.WriteAllText(jsonfilepath, item.Json);
                File jsonfile = new File(jsonfilepath);
                jsonfile.SetReadable(true, false);

                uris.Add(Android.Net.Uri.FromFile(jsonfile));
            }

            sendMail(emailAddresses, uris);
        }

        /// <summary>
        /// The info block is HTML turned into spanned text by Html.FromHtml, so the br tags become
        /// line breaks in the body.
        /// </summary>
        private void sendMail(List<string> emailAddresses, IList<IParcelable> attachments)
        {
            var cred = new CredentialsService();
            var sb = new StringBuilder();

            sb.Append("<h1>Infos</h1><br>")
             .Append("OS: Android<br>")
             .Append(string.Format("App Version: {0}<br>", Compatibility.version))
             .Append(string.Format("Service URL: {0}<br>", cred.URL))
             .Append(string.Format("Username: {0}<br>", cred.Username));

            ISpanned emailmsg = Html.FromHtml(sb.ToString());

            Intent emailIntent = new Intent(Android.Content.Intent.ActionSendMultiple);
            emailIntent.SetFlags(ActivityFlags.NewTask);
            emailIntent.SetType("text/plain");
            emailIntent.PutExtra(Android.Content.Intent.ExtraEmail, emailAddresses.ToArray());
            emailIntent.PutExtra(Android.Content.Intent.ExtraSubject, "Debug Informationen");
            emailIntent.PutExtra(Android.Content.Intent.ExtraText, emailmsg);
            // ExtraStream takes the URIs as a parcelable list, the form ActionSendMultiple uses
            // for several attachments.
            emailIntent.PutParcelableArrayListExtra(Android.Content.Intent.ExtraStream, attachments);

            (Xamarin.Forms.Forms.Context as MainActivity).StartActivity(Android.Content.Intent.CreateChooser(emailIntent, "Mail senden"));
        }
    }
}
