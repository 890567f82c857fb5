// Stands in for the uReset sign-in server the Fingerprint app talks to: it serves {stsUrl}/Authentication/{action} for
// every V2 action with the project's own models, keeps users and sessions in memory, verifies every signature for real
// against the public key sent at enrollment, and has two pages that stand in for the web site (/enroll and /signin).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Caltafen.Fingerprint;
using Caltafen.Fingerprint.Models;
using Caltafen.uReset.Entities;
using Caltafen.uReset.Fingerprint;
using Newtonsoft.Json;
using Actions = Caltafen.uReset.Fingerprint.FingerprintEndpointConstants.V2.Actions;

namespace Caltafen.uReset.Server
{
    public sealed class UResetServer : IDisposable
    {
        private const string ActionsPath = "/Authentication/";
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<Guid, User> _users = new Dictionary<Guid, User>();
        private readonly TextWriter _log;

        /// <summary>
        /// Listens on the address given, e.g. 127.0.0.1:5080; its stsUrl is http://{address}.
        /// </summary>
        public UResetServer(string address, TextWriter log)
        {
            StsUrl = "http://" + address;
            _listener.Prefixes.Add(StsUrl + "/");
            _log = log;
        }

        public string StsUrl { get; }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        public void Dispose() => _listener.Close();

        /// <summary>
        /// The web site's enrollment page: a new user, and the QR text and link that enroll a phone.
        /// </summary>
        public Enrollment Enroll()
        {
            var userId = Guid.NewGuid();
            lock (_users)
            {
                _users.Add(userId, new User());
            }

            var query = $"?stsUrl={Uri.EscapeDataString(StsUrl)}&userId={userId}&push=1";
            return new Enrollment(userId, "caltafenfingerprint://fingerprint" + query, "caltafenfingerprint://enroll" + query);
        }

        /// <summary>
        /// The web site's sign-in: a pending session with the chosen challenge, and what the user
        /// needs to answer it.
        /// </summary>
        public SignIn OpenSignIn(Guid userId, ChallengeType challengeType)
        {
            var challenge = challengeType == ChallengeType.NumberInput ? RandomNumber(6)
                : challengeType == ChallengeType.Qr ? RandomText(64)
                : null;
            lock (_users)
            {
                if (!_users.TryGetValue(userId, out var user))
                {
                    return null;
                }

                user.Session = new Session { ChallengeType = challengeType, Challenge = challenge };
                user.Outcome = null;
            }

            var link = $"caltafenfingerprint://authenticate?returnUrl={Uri.EscapeDataString(StsUrl + "/signin/done")}&browserType=chrome" +
                       (challenge == null ? string.Empty : "&challenge=" + challenge);
            return new SignIn(challengeType == ChallengeType.NumberInput ? challenge : null,
                challengeType == ChallengeType.Qr ? "caltafenfingerprint://authenticate?challenge=" + challenge : null, link);
        }

        public bool IsEnrolled(Guid userId) => Find(userId)?.PublicKey != null;

        public string DeviceToken(Guid userId) => Find(userId)?.DeviceToken;

        /// <summary>
        /// How the last sign-in of the user ended: Authenticated, Rejected, or null while one is
        /// pending or none was opened.
        /// </summary>
        public string SignInOutcome(Guid userId) => Find(userId)?.Outcome;

        private User Find(Guid userId)
        {
            lock (_users)
            {
                return _users.TryGetValue(userId, out var user) ? user : null;
            }
        }

        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            int status = 200;
            string contentType = "application/json", answer;
            try
            {
                lock (_users)
                {
                    if (path.StartsWith(ActionsPath, StringComparison.Ordinal))
                    {
                        answer = JsonConvert.SerializeObject(Act(path.Substring(ActionsPath.Length), body));
                    }
                    else
                    {
                        contentType = "text/plain";
                        answer = Page(path, request.QueryString["userId"], request.QueryString["challenge"]);
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is ArgumentException || e is KeyNotFoundException)
            {
                // A client that takes JSON gets the error as a JSON object, as from a web API.
                status = e is KeyNotFoundException ? 404 : 400;
                var json = request.AcceptTypes?.Contains("application/json") == true;
                contentType = json ? "application/json" : "text/plain";
                answer = json ? JsonConvert.SerializeObject(new { Message = e.Message }) : e.Message;
            }

            _log.WriteLine($"{request.HttpMethod} {path} -> {status} {answer.Split('\n')[0]}");
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Page(string path, string userId, string challenge)
        {
            switch (path)
            {
                case "/enroll":
                    var enrollment = Enroll();
                    return $"User: {enrollment.UserId}\nEnrollment QR-code (tap Scan QR-code, then type it): {enrollment.QrText}\nEnrollment link: {enrollment.Link}\n";
                case "/signin":
                    var challengeType = (ChallengeType)Enum.Parse(typeof(ChallengeType), challenge ?? nameof(ChallengeType.None));
                    var signIn = OpenSignIn(Guid.Parse(userId ?? string.Empty), challengeType) ?? throw new KeyNotFoundException("Unknown user " + userId);
                    return $"Sign-in opened for {userId}, challenge {challengeType}\n" +
                           (signIn.Number == null ? string.Empty : $"Number to type: {signIn.Number}\n") +
                           (signIn.QrText == null ? string.Empty : $"QR-code to show the camera: {signIn.QrText}\n") +
                           $"Browser link: {signIn.Link}\n";
                case "/signin/done":
                    return "Signed in.\n";
                default:
                    throw new KeyNotFoundException("No page " + path);
            }
        }

        private object Act(string action, string body)
        {
            switch (action)
            {
                case Actions.PingEnrollment:
                case Actions.PingAuthentication:
                    return new FingerprintPingResponse { Result = "OK" };
                case Actions.StartEnrollment:
                    return StartEnrollment(JsonConvert.DeserializeObject<FingerprintStartEnrollmentRequest>(body));
                case Actions.CompleteEnrollment:
                    return CompleteEnrollment(JsonConvert.DeserializeObject<FingerprintCompleteEnrollmentRequest>(body));
                case Actions.StartAuthentication:
                    return StartAuthentication(JsonConvert.DeserializeObject<FingerprintStartAuthenticationRequest>(body));
                case Actions.CompleteAuthentication:
                    return CompleteAuthentication(JsonConvert.DeserializeObject<FingerprintCompleteAuthenticationRequest>(body));
                case Actions.RejectAuthenticationSession:
                    return RejectAuthenticationSession(JsonConvert.DeserializeObject<Guid>(body));
                case Actions.UpdatePushToken:
                    return UpdatePushToken(JsonConvert.DeserializeObject<FingerprintUpdatePushTokenRequest>(body));
                default:
                    throw new KeyNotFoundException("No action " + action);
            }
        }

        private FingerprintStartEnrollmentResponse StartEnrollment(FingerprintStartEnrollmentRequest request)
        {
            if (!_users.TryGetValue(request.TransientUserId, out var user))
            {
                return new FingerprintStartEnrollmentResponse(EnrollmentStatus.NoSession);
            }

            user.EnrollmentData = RandomText(32);
            return new FingerprintStartEnrollmentResponse(EnrollmentStatus.Ok, user.EnrollmentData);
        }

        private EnrollmentStatus CompleteEnrollment(FingerprintCompleteEnrollmentRequest request)
        {
            if (!_users.TryGetValue(request.TransientUserId, out var user) || user.EnrollmentData == null)
            {
                return EnrollmentStatus.NoSession;
            }

            var data = user.EnrollmentData;
            user.EnrollmentData = null;
            if (!Verifies(request.EncodedPublicKey, data, request.ClientSignature))
            {
                return EnrollmentStatus.InvalidSignature;
            }

            user.PublicKey = request.EncodedPublicKey;
            user.DeviceToken = request.DeviceToken;
            return EnrollmentStatus.Enrolled;
        }

        private FingerprintStartAuthenticationResponse StartAuthentication(FingerprintStartAuthenticationRequest request)
        {
            if (!_users.TryGetValue(request.TransientUserId, out var user) || user.PublicKey == null)
            {
                return new FingerprintStartAuthenticationResponse(AuthenticationStatus.InvalidUser);
            }

            var session = user.Session;
            if (session == null)
            {
                return new FingerprintStartAuthenticationResponse(AuthenticationStatus.NoSession);
            }

            var needed = session.ChallengeType == ChallengeType.Qr ? ApplicationCapability.QrChallenge
                : session.ChallengeType == ChallengeType.NumberInput ? ApplicationCapability.NumberInputChallenge
                : (ApplicationCapability?)null;
            if (needed != null && request.Capabilities?.Contains(needed.Value) != true)
            {
                return new FingerprintStartAuthenticationResponse(AuthenticationStatus.Incompatible);
            }

            session.DataToSign = RandomText(32);
            return new FingerprintStartAuthenticationResponse(AuthenticationStatus.Ok, session.DataToSign, session.ChallengeType);
        }

        /// <summary>
        /// The signature covers the data to sign followed by the challenge, when there is one.
        /// </summary>
        private AuthenticationStatus CompleteAuthentication(FingerprintCompleteAuthenticationRequest request)
        {
            if (!_users.TryGetValue(request.TransientUserId, out var user) || user.Session?.DataToSign == null)
            {
                return AuthenticationStatus.NoSession;
            }

            var session = user.Session;
            if (session.ChallengeType != ChallengeType.None && request.Challenge != session.Challenge)
            {
                return AuthenticationStatus.InvalidChallenge;
            }

            var signed = session.ChallengeType == ChallengeType.None ? session.DataToSign : session.DataToSign + session.Challenge;
            if (!Verifies(user.PublicKey, signed, request.ClientSignature))
            {
                return AuthenticationStatus.InvalidSignature;
            }

            user.Session = null;
            user.Outcome = nameof(AuthenticationStatus.Authenticated);
            return AuthenticationStatus.Authenticated;
        }

        private FingerprintAuthenticationStatus RejectAuthenticationSession(Guid userId)
        {
            if (!_users.TryGetValue(userId, out var user) || user.Session == null)
            {
                return FingerprintAuthenticationStatus.NoSession;
            }

            user.Session = null;
            user.Outcome = "Rejected";
            return FingerprintAuthenticationStatus.Ok;
        }

        private FingerprintUpdatePushTokenResult UpdatePushToken(FingerprintUpdatePushTokenRequest request)
        {
            if (!_users.TryGetValue(request.TransientUserId, out var user) || user.DeviceToken != request.OldToken || string.IsNullOrEmpty(request.NewToken))
            {
                return FingerprintUpdatePushTokenResult.CreateFailedResult();
            }

            user.DeviceToken = request.NewToken;
            return FingerprintUpdatePushTokenResult.CreateSuccessResult();
        }

        /// <summary>
        /// SHA256 with RSA, PKCS#1 v1.5, over the UTF-8 text, with the public key as a CSP blob.
        /// </summary>
        private static bool Verifies(string encodedPublicKey, string data, string signature)
        {
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportCspBlob(Convert.FromBase64String(encodedPublicKey));
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(data), Convert.FromBase64String(signature ?? string.Empty), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentNullException)
            {
                return false;
            }
        }

        private static string RandomNumber(int digits) => new string(RandomBytes(digits).Select(b => (char)('0' + b % 10)).ToArray());

        private static string RandomText(int length)
        {
            const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(RandomBytes(length).Select(b => Alphabet[b % Alphabet.Length]).ToArray());
        }

        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return bytes;
        }

        private sealed class User
        {
            public string EnrollmentData;
            public string PublicKey;
            public string DeviceToken;
            public Session Session;
            public string Outcome;
        }

        private sealed class Session
        {
            public ChallengeType ChallengeType;
            public string Challenge;
            public string DataToSign;
        }
    }

    public sealed class Enrollment
    {
        public Enrollment(Guid userId, string qrText, string link)
        {
            UserId = userId;
            QrText = qrText;
            Link = link;
        }

        public Guid UserId { get; }

        public string QrText { get; }

        public string Link { get; }
    }

    public sealed class SignIn
    {
        public SignIn(string number, string qrText, string link)
        {
            Number = number;
            QrText = qrText;
            Link = link;
        }

        /// <summary>
        /// The number to type, for a NumberInput challenge.
        /// </summary>
        public string Number { get; }

        /// <summary>
        /// The text of the QR-code to show the camera, for a Qr challenge.
        /// </summary>
        public string QrText { get; }

        /// <summary>
        /// The link a browser opens the app with.
        /// </summary>
        public string Link { get; }
    }
}
