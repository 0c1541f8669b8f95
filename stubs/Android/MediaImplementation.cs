// Stand-in for Plugin.Media's Android implementation: the device camera takes a placeholder picture.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class MediaImplementation : IMedia
    {
        // A 64x48 grey picture: what the stand-in camera sees.
        private const string Picture = "iVBORw0KGgoAAAANSUhEUgAAAEAAAAAwCAAAAACEICPDAAAAeklEQVR42u3Myw0AIQhFUeu0Euq0opkYQ0R+KpvJBLbcd0oNXqktdAkkkMCHAIDAHjpwTbzLAVwRfYfAMTFWE3BE4IYA28S0WIAtgvQMcImlFgCTYK0IqIRQKoBIiJ0KMEKpDIAQamMCSBiFA3TC/LuAdwkkkMCfgOA9oK5xENzbtuIAAAAASUVORK5CYII=";

        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => false;

        /// <summary>Stores the picture as the app's external files do: sdcard/Android/data/files/Pictures/[Directory/]Name.</summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var folder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Android", "data", "files", "Pictures", options?.Directory ?? "");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, string.IsNullOrEmpty(options?.Name) ? $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.jpg" : options.Name);
            // The quality and size options only reach the message below; the plugin compresses and
            // resizes a real photo by them, while here the same bytes are always written.
            File.WriteAllBytes(path, Convert.FromBase64String(Picture));
            Android.App.Instrumentation.Show($"Camera: picture taken ({Path.GetFileName(path)}, quality {options?.CompressionQuality} %, size {options?.CustomPhotoSize} %)");
            return Task.FromResult(new MediaFile(path, () => File.OpenRead(path)));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult<MediaFile>(null);
    }
}
