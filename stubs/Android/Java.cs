// Stand-in for Mono.Android's Java.Lang and Java.IO bindings (headless, on System.IO).
using System;
using System.IO;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Always zero, as no Java object stands behind it; in Mono.Android this is the JNI handle
        /// of the Java peer.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public virtual void Dispose()
        {
        }
    }

    public interface ICharSequence
    {
    }

    public class IllegalArgumentException : System.Exception
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : System.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool SetReadable(bool readable, bool ownerOnly)
        {
            if (!System.IO.File.Exists(AbsolutePath) || OperatingSystem.IsWindows())
            {
                return false;
            }
            var read = ownerOnly ? UnixFileMode.UserRead : UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
            var mode = System.IO.File.GetUnixFileMode(AbsolutePath);
            System.IO.File.SetUnixFileMode(AbsolutePath, readable ? mode | read : mode & ~read);
            return true;
        }

        public override string ToString() => Path;
    }
}
