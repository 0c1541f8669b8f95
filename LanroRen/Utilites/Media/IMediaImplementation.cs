using Plugin.Media.Abstractions;

namespace LanroRen.Utilites.Media
{
    /// <summary>
    /// Interface of an Media implementation, wrapping the plugins media interface
    /// in case of problems or the destance of the plugin, the appropriate interface
    /// for the platform can be implemented with the plugin and the  
    /// implemented interface used instead.
    /// </summary>
    public interface IMediaImplementation
    {
        /// <summary>
        /// Returns the media plugin interface, so a platform can supply its own implementation
        /// instead.
        /// </summary>
        IMedia GetImplementation();
    }
}
