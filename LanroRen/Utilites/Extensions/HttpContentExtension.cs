/*
 * Adds a ReadAsAsync extension that reads an HTTP body as JSON and deserializes it into T with
 * Newtonsoft.Json. It returns default(T) for an explicitly empty body or for any media type other
 * than JSON.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanroRen.Utilites.Extensions
{
    public static class HttpContentExtensions
    {
        public static async Task<T> ReadAsAsync<T>(this HttpContent content)
        {
            // A missing Content-Length header is null, not zero, so such a body still goes on to
            // the media type check.
            if (content.Headers.ContentLength == 0)
            {
                return default(T);
            }
            else if (content.Headers.ContentType?.MediaType == "application/json")
            {
                var json = await content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(json);
            }

            return default(T);
        }
    }
}
