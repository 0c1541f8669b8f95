/*
 * Android ISaveAndLoad resolved through DependencyService. Every file name is resolved against the
 * app's personal folder, and signature files are recognised only by a name ending in _QS or _AV.
 */
using System.IO;
using System.Linq;
using LanroRen.Utilites;
using Environment = System.Environment;

[assembly: Xamarin.Forms.Dependency(typeof(LanroRen.Droid.SaveAndLoadDroid))]
namespace LanroRen.Droid
{
    /// <summary>
    ///     Dateien (Unterschriften, Fotos, Texte) im persönlichen Ordner der App.
    /// </summary>
    public class SaveAndLoadDroid : ISaveAndLoad
    {
        public string PersonalFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
        }

        public string CombineWithPersonalFolder(string filename)
        {
            return Path.Combine(PersonalFolder, filename);
        }

        public void SaveText(string filename, string text)
        {
            File.WriteAllText(CombineWithPersonalFolder(filename), text);
        }

        public string LoadText(string filename)
        {
            return File.ReadAllText(CombineWithPersonalFolder(filename));
        }

        /// <summary>
        /// Copies from the stream's current position and leaves the stream open for the caller. Any
        /// existing file is removed first, and the full path is returned so the caller can store
        /// it.
        /// </summary>
        public string SaveAndReplaceStream(string filename, Stream stream)
        {
            var path = CombineWithPersonalFolder(filename);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            using (var file = File.Create(path))
            {
                stream.CopyTo(file);
            }
            return path;
        }

        public Stream LoadStream(string filename)
        {
            // Reads the whole file into memory, so the returned stream holds no file handle; a
            // missing file throws.
            return new MemoryStream(File.ReadAllBytes(CombineWithPersonalFolder(filename)));
        }

        public string[] Signatures()
        {
            // Only bare names ending in _QS or _AV match, so a name with an extension after the
            // suffix is not listed and DeleteSignatures leaves it in place.
            return Directory.GetFiles(PersonalFolder)
                .Select(Path.GetFileName)
                .Where(name => name.EndsWith("_QS") || name.EndsWith("_AV"))
                .ToArray();
        }

        public void DeleteSignatures()
        {
            foreach (var name in Signatures())
            {
                File.Delete(CombineWithPersonalFolder(name));
            }
        }
    }
}
