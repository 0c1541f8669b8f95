using System.Net.Http;

namespace LanroRen.RestServiceConsumer.Interfaces
{
    /// <summary>
    /// solution comparable to the static C# object System.Net.ServicePointManager for Xamarin projects
    /// </summary>
    public interface IServicePointManager
    {
        /// <summary>
        /// Corresponds to the ServicePointManager.ServerCertificateValidationCallback method
        /// </summary>
        void EnableUntrustedCertificates();

        /// <summary>
        /// HttpClient represents the System.Net.Http.HttpClient C# class.
        /// This class needs to be implemented by a platform specific service (more details under references)
        /// </summary>
        /// <returns></returns>
        HttpClient GetPlatformHttpClient();
    }
}
