using System;

namespace LanroRen.Utilites
{
    /// <summary>
    /// Provide all interface methods for a Version Info Page.
    /// Every method is implemented by a platform specific solution
    /// </summary>
    public interface IVersionInfo
    {
        string GetPlatform();

        /// <summary>
        /// Separate display and internal version strings, each supplied per platform.
        /// </summary>
        string GetVersionDisplay();

        string GetVersionInternal();
    }
}
