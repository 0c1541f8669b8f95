/*
 * Builds the "QSI" Authorization header for REST calls by HMAC-signing each request. It is
 * constructed with the app credentials and an optional user token. For each request,
 * AddAuthorizationHeader joins the app ID, token ID, method, encoded URI, timestamp, nonce and
 * body hash, then signs them with the app key plus the token key. The header carries every part
 * except the key, so the server can rebuild the string and compare the digest.
 */
using PCLCrypto;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using LanroRen.Models;

namespace LanroRen.RestServiceConsumer
{
    public class AuthorizationDelegating
    {
        private string AppId;
        private string AppKey;
        private string Scheme;
        private string TokenId;
        private string TokenKey;

        public AuthorizationDelegating(string appId, string appKey, UserTokenModel token = null)
        {
            Scheme = "QSI";
            AppId = appId;
            AppKey = appKey;
            // The token is used only while ExpiryDateTime is not earlier than the current UTC
            // time. An expired or missing token leaves both token fields empty.
            if (token != null && token.ExpiryDateTime >= DateTime.UtcNow)
            {
                TokenId = token.TokenId.ToString();
                TokenKey = token.TokenKey;
            }
            else
            {
                TokenId = string.Empty;
                TokenKey = string.Empty;
            }
        }

        public async Task<AuthenticationHeaderValue> AddAuthorizationHeader(
            HttpClient client,
            HttpContent requestContent,
            string requestUri,
            HttpMethod method)
        {
            string requestContentBase64String = string.Empty;

            // Joins the base address and the relative URI, URL-encodes the result and lowercases
            // it. The server must build the same string for the signature to match.
            string uri = WebUtility.UrlEncode((client.BaseAddress == null ? "" : client.BaseAddress.ToString()) + requestUri).ToLower();

            System.DateTime baseDate = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var timeSpan = DateTime.UtcNow - baseDate;

            // Whole seconds since the Unix epoch, rounded. For example, 90.4 seconds gives "90".
            var requestTimeStamp = Convert.ToUInt64(timeSpan.TotalSeconds).ToString();

            Guid guid = Guid.NewGuid();

            // A new GUID in "N" format, 32 hex digits without hyphens, so each request carries a
            // different nonce.
            var nonce = guid.ToString("N");

            // Only requests with a body add a Base64 MD5 hash of the body bytes. Without a body,
            // this part of the signed string stays empty.
            if (requestContent != null)
            {
                byte[] content = await requestContent.ReadAsByteArrayAsync();
                IHashAlgorithmProvider md5 = WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(PCLCrypto.HashAlgorithm.Md5);
                byte[] hash = md5.HashData(content);
                requestContentBase64String = Convert.ToBase64String(hash);
            }
            // The parts are joined with no separators, so their order must match the server's
            // exactly.
            string data = String.Format("{0}{1}{2}{3}{4}{5}{6}", AppId, TokenId, method.Method, uri, requestTimeStamp, nonce, requestContentBase64String);

            byte[] secretKeyBytes = Convert.FromBase64String(AppKey);
            byte[] tokenKeyBytes = Convert.FromBase64String(TokenKey);
            // The HMAC key is the decoded app key followed by the decoded token key.
            byte[] key = secretKeyBytes.Concat(tokenKeyBytes).ToArray();

            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            CryptographicHash hashMac = WinRTCrypto.MacAlgorithmProvider.OpenAlgorithm(MacAlgorithm.HmacSha256).CreateHash(key);
            hashMac.Append(dataBytes);
            var digestString = Convert.ToBase64String(hashMac.GetValueAndReset());

            // Gives "AppId:TokenId:digest:nonce:timestamp" under the QSI scheme.
            return new AuthenticationHeaderValue(Scheme, String.Format("{0}:{1}:{2}:{3}:{4}", AppId, TokenId, digestString, nonce, requestTimeStamp));
        }
    }
}
