using System.IO;

namespace LanroRen.Utilites
{
    /// <summary>
    /// Provides common methods needed to save, store and read strings / streams of output files from a platform's filesystem
    /// </summary>
    public interface ISaveAndLoad
    {
        /// <summary>
        /// Writes a string to a file in the personal platform folder.
        /// If no file like that exists, the file is created on the way.
        /// If a file like that already exist the file is deleted before it will be overwritten
        /// </summary>
        /// <param name="filename">Name of the file within the platform's personal folder</param>
        /// <param name="text">the string to be written as file</param>
        void SaveText(string filename, string text);

        /// <summary>
        /// Reads a given file in the platform's personal folder into a string
        /// </summary>
        /// <param name="filename">the file within the platform's personal folder to be read into a string</param>
        /// <returns>the string generated from the file's byte stream</returns>
        string LoadText(string filename);

        /// <summary>
        /// If a file like that already exist the file is deleted before it will be overwritten.
        /// Saves a given stream into a file to the platform's personal folder 
        /// </summary>
        /// <param name="filename">the name of the file in teh platform's personal folder where the stream has to be written into</param>
        /// <param name="stream">the stream to be saved as a file into the platform's personal folder</param>
        /// <returns>the path to the file in teh hatforms personal folder</returns>
        string SaveAndReplaceStream(string filename, Stream stream);

        /// <summary>
        /// Reads a stream from a file in the platform's personal folder
        /// </summary>
        /// <param name="filename">the file within the platform's personal folder</param>
        /// <returns>a stream with the file's content</returns>
        Stream LoadStream(string filename);

        /// <summary>
        /// Reads all file names of signatures to a given transfer, identified by its key, from the platform's personal folder
        /// </summary>
        /// <returns>an array of strings as the signature files' names</returns>
        string[] Signatures();

        /// <summary>
        /// Intended to delete all saved signatures
        /// </summary>
        void DeleteSignatures();

        /// <summary>
        /// Gets the user's personal folder username
        /// </summary>
        string PersonalFolder { get; }

        /// <summary>
        /// Creates a combined path with the platform's personal folder and a file name included
        /// </summary>
        /// <param name="filename">the file within the platform's personal folder while creating the combined path</param>
        /// <returns>the combined path from the items int the arguemnt and the plattforms personal folder</returns>
        string CombineWithPersonalFolder(string filename);
    }
}
