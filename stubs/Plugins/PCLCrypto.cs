// Stand-in for PCLCrypto: WinRT-style hash and MAC providers over System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum HashAlgorithm
    {
        Md5,
        Sha1,
        Sha256,
        Sha384,
        Sha512
    }

    public enum MacAlgorithm
    {
        HmacMd5,
        HmacSha1,
        HmacSha256,
        HmacSha384,
        HmacSha512
    }

    public interface IHashAlgorithmProvider
    {
        HashAlgorithm Algorithm { get; }
        byte[] HashData(byte[] data);
    }

    public interface IHashAlgorithmProviderFactory
    {
        IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm);
    }

    public interface IMacAlgorithmProvider
    {
        MacAlgorithm Algorithm { get; }
        CryptographicHash CreateHash(byte[] keyMaterial);
    }

    public interface IMacAlgorithmProviderFactory
    {
        IMacAlgorithmProvider OpenAlgorithm(MacAlgorithm algorithm);
    }

    /// <summary>An incremental hash: Append data, then GetValueAndReset.</summary>
    public class CryptographicHash
    {
        private readonly IncrementalHash hash;

        internal CryptographicHash(IncrementalHash hash)
        {
            this.hash = hash;
        }

        public void Append(byte[] data)
        {
            hash.AppendData(data);
        }

        public byte[] GetValueAndReset()
        {
            return hash.GetHashAndReset();
        }
    }

    public static class WinRTCrypto
    {
        public static IHashAlgorithmProviderFactory HashAlgorithmProvider { get; } = new HashFactory();

        public static IMacAlgorithmProviderFactory MacAlgorithmProvider { get; } = new MacFactory();

        private static HashAlgorithmName Name(string algorithm)
        {
            switch (algorithm)
            {
                case "Md5": return HashAlgorithmName.MD5;
                case "Sha1": return HashAlgorithmName.SHA1;
                case "Sha256": return HashAlgorithmName.SHA256;
                case "Sha384": return HashAlgorithmName.SHA384;
                case "Sha512": return HashAlgorithmName.SHA512;
                default: throw new NotSupportedException(algorithm);
            }
        }

        private class HashFactory : IHashAlgorithmProviderFactory
        {
            public IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm)
            {
                return new HashProvider(algorithm);
            }
        }

        private class HashProvider : IHashAlgorithmProvider
        {
            public HashProvider(HashAlgorithm algorithm)
            {
                Algorithm = algorithm;
            }

            public HashAlgorithm Algorithm { get; }

            public byte[] HashData(byte[] data)
            {
                using (var hash = IncrementalHash.CreateHash(Name(Algorithm.ToString())))
                {
                    hash.AppendData(data);
                    return hash.GetHashAndReset();
                }
            }
        }

        private class MacFactory : IMacAlgorithmProviderFactory
        {
            public IMacAlgorithmProvider OpenAlgorithm(MacAlgorithm algorithm)
            {
                return new MacProvider(algorithm);
            }
        }

        private class MacProvider : IMacAlgorithmProvider
        {
            public MacProvider(MacAlgorithm algorithm)
            {
                Algorithm = algorithm;
            }

            public MacAlgorithm Algorithm { get; }

            public CryptographicHash CreateHash(byte[] keyMaterial)
            {
                return new CryptographicHash(IncrementalHash.CreateHMAC(Name(Algorithm.ToString().Substring(4)), keyMaterial));
            }
        }
    }
}
