// Stand-in for Mono.Android: Android.OS, Android.Runtime, Android.Text, Android.Net and the namespaces 002 only imports.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
    }

    public static class Environment
    {
        /// <summary>The shared storage: $EXTERNAL_STORAGE as on a device, else "sdcard" in the device folder ($HOME).</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
                if (string.IsNullOrEmpty(path))
                {
                    path = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("HOME") ?? ".", "sdcard");
                }
                // Creates the folder on every read, which Android's getter does not do.
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Names the app's Resource class (aapt's Resource.designer.cs carries it).</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public static class Html
    {
        private sealed class Spanned : Java.Lang.Object, ISpanned
        {
            private readonly string text;

            public Spanned(string text)
            {
                this.text = text;
            }

            public override string ToString() => text;
        }

        public static ISpanned FromHtml(string source)
        {
            // Only line breaks and closing h, p and div tags become newlines, and all other tags
            // are dropped, while Android turns the markup into styled spans.
            var text = Regex.Replace(source ?? "", @"<br\s*/?>|</(h\d|p|div)>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return new Spanned(WebUtility.HtmlDecode(text));
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private Uri(string scheme, string path)
        {
            Scheme = scheme;
            Path = path;
        }

        public string Scheme { get; }

        public string Path { get; }

        public static Uri FromFile(Java.IO.File file) => new Uri("file", file.AbsolutePath);

        public override string ToString() => Scheme + "://" + Path;
    }
}
