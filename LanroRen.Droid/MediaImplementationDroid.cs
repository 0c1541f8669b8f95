/*
 * Creates one Plugin.Media MediaImplementation on first use and keeps it in a static field, so
 * every instance of this class returns that same object afterwards.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using LanroRen.Utilites.Media;

[assembly: Xamarin.Forms.Dependency(
    typeof(LanroRen.Droid.MediaImplementationDroid)
)]

namespace LanroRen.Droid
{
    public class MediaImplementationDroid : IMediaImplementation
    {
        private static IMedia implementation;
        public IMedia GetImplementation()
        {
            if (implementation == null)
            {
                implementation = new MediaImplementation();
            }

            return implementation;
        }
    }
}
