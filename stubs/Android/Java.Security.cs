// Stands in for the Android keystore and the Java security classes the Fingerprint head calls: real RSA key pairs with
// real self-signed certificates (Mono.Security's X509CertificateBuilder), kept in the app's storage, and real
// SHA256withRSA signatures. A key that needs the user's authentication signs only after the biometric prompt.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Android.StandIn;

namespace Java.Security
{
    public interface IKey
    {
    }

    public interface IPrivateKey : IKey
    {
    }

    public interface IPublicKey : IKey
    {
    }

    public class GeneralSecurityException : Exception
    {
        public GeneralSecurityException(string message) : base(message)
        {
        }
    }

    public class KeyStoreException : GeneralSecurityException
    {
        public KeyStoreException(string message) : base(message)
        {
        }
    }

    public class InvalidKeyException : GeneralSecurityException
    {
        public InvalidKeyException(string message) : base(message)
        {
        }
    }

    public class SignatureException : GeneralSecurityException
    {
        public SignatureException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A key of the store: its RSA key and whether using it needs the user's authentication.
    /// </summary>
    internal sealed class AndroidKey : Java.Lang.Object, IPrivateKey, IPublicKey
    {
        /// <summary>
        /// Private and Public are one object holding the whole RSA key, so the public side can also
        /// sign, unlike Java's two separate keys.
        /// </summary>
        public AndroidKey(RSA rsa, bool userAuthenticationRequired)
        {
            Rsa = rsa;
            UserAuthenticationRequired = userAuthenticationRequired;
        }

        public RSA Rsa { get; }

        public bool UserAuthenticationRequired { get; }
    }

    public sealed class KeyPair : Java.Lang.Object
    {
        internal KeyPair(AndroidKey key)
        {
            Private = key;
            Public = key;
        }

        public IPrivateKey Private { get; }

        public IPublicKey Public { get; }
    }

    public class KeyStore : Java.Lang.Object
    {
        private const string Provider = "AndroidKeyStore";
        private const string Folder = "AndroidKeyStore";

        private KeyStore()
        {
        }

        public interface IEntry
        {
        }

        public interface ILoadStoreParameter
        {
        }

        public interface IProtectionParameter
        {
        }

        public sealed class PrivateKeyEntry : Java.Lang.Object, IEntry
        {
            internal PrivateKeyEntry(IPrivateKey privateKey, Cert.Certificate certificate)
            {
                PrivateKey = privateKey;
                Certificate = certificate;
            }

            public IPrivateKey PrivateKey { get; }

            public Cert.Certificate Certificate { get; }
        }

        public static KeyStore GetInstance(string type)
        {
            if (type != Provider)
            {
                throw new KeyStoreException(type + " not found");
            }

            return new KeyStore();
        }

        /// <summary>
        /// Empty body: GetEntry and GetCertificate work here without Load, whereas Java's KeyStore
        /// throws KeyStoreException until the store has been loaded.
        /// </summary>
        public void Load(ILoadStoreParameter param)
        {
        }

        public IEntry GetEntry(string alias, IProtectionParameter protParam)
        {
            var stored = Read(alias);
            return stored == null ? null : new PrivateKeyEntry(stored.Item1, stored.Item2);
        }

        public Cert.Certificate GetCertificate(string alias) => Read(alias)?.Item2;

        /// <summary>
        /// Keys live in the app's storage, so they outlast a run of the app.
        /// </summary>
        internal static void Write(string alias, RSA rsa, bool userAuthenticationRequired, byte[] certificate)
        {
            var entry = new XElement("Key",
                new XAttribute("UserAuthenticationRequired", userAuthenticationRequired),
                new XElement("Rsa", XElement.Parse(rsa.ToXmlString(true))),
                new XElement("Certificate", Convert.ToBase64String(certificate)));
            using (var storage = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                storage.CreateDirectory(Folder);
                using (var stream = new IsolatedStorageFileStream(FileName(alias), FileMode.Create, storage))
                {
                    entry.Save(stream);
                }
            }
        }

        private static Tuple<AndroidKey, Cert.Certificate> Read(string alias)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (!storage.FileExists(FileName(alias)))
                {
                    return null;
                }

                XElement entry;
                using (var stream = new IsolatedStorageFileStream(FileName(alias), FileMode.Open, storage))
                {
                    entry = XElement.Load(stream);
                }

                var rsa = RSA.Create();
                rsa.FromXmlString(entry.Element("Rsa").FirstNode.ToString());
                var key = new AndroidKey(rsa, (bool)entry.Attribute("UserAuthenticationRequired"));
                return Tuple.Create(key, new Cert.Certificate(Convert.FromBase64String(entry.Element("Certificate").Value)));
            }
        }

        private static string FileName(string alias)
        {
            var package = Phone.Current.PackageName;
            return $"{Folder}/{package}.{Convert.ToBase64String(Encoding.UTF8.GetBytes(alias)).Replace('/', '_')}.xml";
        }
    }

    public class KeyPairGenerator : Java.Lang.Object
    {
        private Android.Security.Keystore.KeyGenParameterSpec _spec;

        private KeyPairGenerator()
        {
        }

        public static KeyPairGenerator GetInstance(string algorithm, string provider)
        {
            // Java throws NoSuchAlgorithmException or NoSuchProviderException here; this stub
            // throws their base GeneralSecurityException, which a catch of either subtype would
            // miss.
            if (algorithm != Android.Security.Keystore.KeyProperties.KeyAlgorithmRsa || provider != "AndroidKeyStore")
            {
                throw new GeneralSecurityException(algorithm + " KeyPairGenerator not available from " + provider);
            }

            return new KeyPairGenerator();
        }

        public void Initialize(Spec.IAlgorithmParameterSpec spec)
        {
            // A spec of another type gives InvalidCastException here, where Java throws
            // InvalidAlgorithmParameterException.
            _spec = (Android.Security.Keystore.KeyGenParameterSpec)spec;
        }

        /// <summary>
        /// Makes the key pair of the spec's size and a self-signed certificate over it, and keeps
        /// both under the spec's alias, replacing what was there.
        /// </summary>
        public KeyPair GenerateKeyPair()
        {
            var rsa = new RSACryptoServiceProvider(_spec.KeySize);
            var builder = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = _spec.CertificateSerialNumber.ToByteArray(),
                IssuerName = _spec.CertificateSubject.Name,
                SubjectName = _spec.CertificateSubject.Name,
                NotBefore = _spec.CertificateNotBefore.Value,
                NotAfter = _spec.CertificateNotAfter.Value,
                SubjectPublicKey = rsa,
                Hash = "SHA256"
            };
            var certificate = builder.Sign(rsa);
            KeyStore.Write(_spec.KeystoreAlias, rsa, _spec.IsUserAuthenticationRequired, certificate);
            return new KeyPair(new AndroidKey(rsa, _spec.IsUserAuthenticationRequired));
        }
    }

    public class Signature : Java.Lang.Object
    {
        private readonly MemoryStream _data = new MemoryStream();
        private AndroidKey _key;

        private Signature()
        {
        }

        /// <summary>
        /// Set by the biometric prompt when the user is authenticated for this signature.
        /// </summary>
        internal bool IsUserAuthenticated { get; set; }

        public static Signature GetInstance(string algorithm)
        {
            // Java throws NoSuchAlgorithmException for an unknown algorithm; this stub throws the
            // base GeneralSecurityException.
            if (algorithm != "SHA256withRSA")
            {
                throw new GeneralSecurityException(algorithm + " Signature not available");
            }

            return new Signature();
        }

        public void InitSign(IPrivateKey privateKey)
        {
            _key = privateKey as AndroidKey ?? throw new InvalidKeyException("Unsupported key: " + (privateKey?.ToString() ?? "null"));
            _data.SetLength(0);
            IsUserAuthenticated = false;
        }

        public void Update(byte[] data) => _data.Write(data, 0, data.Length);

        /// <summary>
        /// Sign before InitSign fails here with NullReferenceException on the missing key, where
        /// Java throws SignatureException because the object is not initialized for signing.
        /// </summary>
        public byte[] Sign()
        {
            if (_key.UserAuthenticationRequired && !IsUserAuthenticated)
            {
                throw new SignatureException("Key user not authenticated");
            }

            var signature = _key.Rsa.SignData(_data.ToArray(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            _data.SetLength(0);
            return signature;
        }
    }
}

namespace Java.Security.Cert
{
    public class Certificate : Java.Lang.Object
    {
        private readonly byte[] _encoded;

        internal Certificate(byte[] encoded)
        {
            _encoded = encoded;
        }

        /// <summary>
        /// DER, as Java gives it.
        /// </summary>
        public byte[] GetEncoded() => (byte[])_encoded.Clone();
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec
    {
    }
}

namespace Java.Math
{
    public class BigInteger : Java.Lang.Object
    {
        private readonly System.Numerics.BigInteger _value;

        private BigInteger(System.Numerics.BigInteger value)
        {
            _value = value;
        }

        public static BigInteger One { get; } = new BigInteger(System.Numerics.BigInteger.One);

        /// <summary>
        /// Big-endian, as Java gives it.
        /// </summary>
        public byte[] ToByteArray()
        {
            var bytes = _value.ToByteArray();
            Array.Reverse(bytes);
            return bytes;
        }
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        internal Date(DateTime value)
        {
            Value = value;
        }

        internal DateTime Value { get; }
    }

    public class TimeZone : Java.Lang.Object
    {
        public static TimeZone Default { get; } = new TimeZone();
    }

    /// <summary>
    /// A lenient Gregorian calendar: out-of-range days roll into the next or previous month.
    /// </summary>
    public class Calendar : Java.Lang.Object
    {
        private DateTime _time = DateTime.Now;

        public Date Time => new Date(_time);

        /// <summary>
        /// The zone argument is ignored and the time is the machine's local time, while Java's
        /// calendar works in the zone it is given.
        /// </summary>
        public static Calendar GetInstance(TimeZone zone) => new Calendar();

        public void Set(int year, int month, int date)
        {
            _time = new DateTime(year, 1, 1, _time.Hour, _time.Minute, _time.Second, DateTimeKind.Local).AddMonths(month).AddDays(date - 1);
        }
    }
}

namespace Javax.Security.Auth.X500
{
    public sealed class X500Principal : Java.Lang.Object
    {
        public X500Principal(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Android.Security.Keystore
{
    using Java.Math;
    using Java.Util;
    using Javax.Security.Auth.X500;

    [Flags]
    public enum KeyStorePurpose
    {
        Sign = 4,
        Verify = 8
    }

    public static class KeyProperties
    {
        public const string KeyAlgorithmRsa = "RSA";
        public const string DigestSha256 = "SHA-256";
        public const string DigestSha512 = "SHA-512";
        public const string SignaturePaddingRsaPkcs1 = "PKCS1";
    }

    public sealed class KeyGenParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        private KeyGenParameterSpec()
        {
        }

        public string KeystoreAlias { get; private set; }
        public int KeySize { get; private set; } = 2048;
        public bool IsUserAuthenticationRequired { get; private set; }
        public Date CertificateNotBefore { get; private set; }
        public Date CertificateNotAfter { get; private set; }
        public BigInteger CertificateSerialNumber { get; private set; }
        public X500Principal CertificateSubject { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly KeyGenParameterSpec _spec = new KeyGenParameterSpec();

            /// <summary>
            /// The purposes are ignored, so any key can sign here, while Android keeps a key to the
            /// purposes it was built with.
            /// </summary>
            public Builder(string keystoreAlias, KeyStorePurpose purposes)
            {
                _spec.KeystoreAlias = keystoreAlias;
                _spec.CertificateNotBefore = new Date(new DateTime(1970, 1, 1));
                _spec.CertificateNotAfter = new Date(new DateTime(2048, 1, 1));
                _spec.CertificateSerialNumber = BigInteger.One;
                _spec.CertificateSubject = new X500Principal("CN=fake");
            }

            /// <summary>
            /// The digests are ignored and signing always uses SHA-256, while Android lets a key
            /// sign only with the digests it was built with.
            /// </summary>
            public Builder SetDigests(params string[] digests) => this;

            /// <summary>
            /// The paddings are ignored and signing always uses PKCS#1, while Android lets a key
            /// sign only with the paddings it was built with.
            /// </summary>
            public Builder SetSignaturePaddings(params string[] paddings) => this;

            public Builder SetUserAuthenticationRequired(bool required)
            {
                _spec.IsUserAuthenticationRequired = required;
                return this;
            }

            public Builder SetCertificateNotAfter(Date date)
            {
                _spec.CertificateNotAfter = date;
                return this;
            }

            public Builder SetCertificateNotBefore(Date date)
            {
                _spec.CertificateNotBefore = date;
                return this;
            }

            public Builder SetCertificateSerialNumber(BigInteger serialNumber)
            {
                _spec.CertificateSerialNumber = serialNumber;
                return this;
            }

            public Builder SetCertificateSubject(X500Principal subject)
            {
                _spec.CertificateSubject = subject;
                return this;
            }

            public Builder SetKeySize(int keySize)
            {
                _spec.KeySize = keySize;
                return this;
            }

            public KeyGenParameterSpec Build() => _spec;
        }
    }
}
