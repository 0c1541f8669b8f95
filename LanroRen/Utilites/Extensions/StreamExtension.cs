/*
 * Reads a stream from its current position to the end into a byte array and disposes the source
 * afterwards, even when copying fails. Null input yields null.
 */
using System.IO;

namespace LanroRen.Utilites.Extensions
{
    public static class StreamExtension
    {
        /// <summary>
        /// Liest den Stream vollständig und schließt ihn.
        /// </summary>
        public static byte[] ToByteArray(this Stream stream)
        {
            if (stream == null)
            {
                return null;
            }

            using (stream)
            using (var ziel = new MemoryStream())
            {
                stream.CopyTo(ziel);
                return ziel.ToArray();
            }
        }
    }
}
