/*
 * Talks to the Misalio web API over JSON. Send builds each request against the base address,
 * writes the body with the shared serializer options, turns a failed status into ServerException
 * and reads the reply into the requested type. Each static method wraps one endpoint, mostly
 * passing the session's userId and token in the body. The plain classes are reply shapes read
 * through public fields. MisalioDevice records the store build once Init is called, and
 * CheckoutParams carries the session and user details between checkout steps.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Misalio
{
    public enum PushIdType
    {
        /// <summary>
        /// The explicit numbers are what AddPushId sends as the type, so they must not change.
        /// </summary>
        APNS_TYPE_ID = 1,
        FCM_TYPE_ID = 2,
    }

    public class LoginResponse
    {
        /// <summary>
        /// These are public fields, not properties, so they are filled only because the serializer
        /// options include fields.
        /// </summary>
        public string userId = "";
        public string token = "";
    }

    public class UserData
    {
        public string? email;
        public string? firstName;
        public string? lastName;
        public string? address1;
        public string? address2;
        public string? city;
        public string? state;
        public string? zip;
        public string? phone;
        public string? paypalEmail;
        public bool paypalEmailConfirmed;
    }

    public class UserMeta
    {
        public string? paypalIdentityUrl;
    }

    public class ValidateUserResponse
    {
        public UserData data = new();
        public UserMeta meta = new();
    }

    /// <summary>The client of the Misalio web API, at the address in the MISALIO_API_URL setting.</summary>
    public static class MisalioApi
    {
        /// <summary>
        /// Web defaults match camelCase names case-insensitively, IncludeFields lets the field-only
        /// classes fill, and enums travel as their names rather than as numbers.
        /// </summary>
        internal static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() },
        };

        /// <summary>
        /// One client is shared by every call; a request still waiting after 20 seconds fails with
        /// a timeout exception.
        /// </summary>
        static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>
        /// Read again on every use, so a changed MISALIO_API_URL affects the next request; when it
        /// is unset, the fixed address is used.
        /// </summary>
        static Uri BaseAddress => new(Environment.GetEnvironmentVariable("MISALIO_API_URL") ?? "https://misalio.com");

        public static string Host => BaseAddress.Authority;

        /// <summary>Sends a request to the service; throws <see cref="ServerException"/> with the service's error.</summary>
        public static async Task<T> Send<T>(HttpMethod method, string path, object? body = null)
        {
            // Paths begin with "/", so they replace any path in the base address rather than being
            // appended to it.
            using var request = new HttpRequestMessage(method, new Uri(BaseAddress, path));
            if (body != null)
                request.Content = JsonContent.Create(body, body.GetType(), options: Json);
            using var response = await Client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                // Only a JSON error body is parsed, and its "error" property becomes the message;
                // otherwise the HTTP reason phrase is used, and failing that "Server error".
                var error = response.Content.Headers.ContentType?.MediaType == "application/json" ? await response.Content.ReadFromJsonAsync<JsonObject>() : null;
                throw new ServerException((string?)error?["error"] ?? response.ReasonPhrase ?? "Server error");
            }
            // A reply body of JSON null yields null despite the non-null return type.
            return (await response.Content.ReadFromJsonAsync<T>(Json))!;
        }

        /// <summary>An error answered by the service.</summary>
        public class ServerException(string message) : Exception(message);

        public static async Task<bool> CheckInternet()
        {
            try
            {
                // Any failure, a server error included, makes this return false.
                await Send<JsonObject>(HttpMethod.Get, "/api/ping");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static Task Register(string email, string password, string? marketRef) =>
            Send<JsonObject>(HttpMethod.Post, "/api/user/register", new { email, password, marketRef });

        public static Task<LoginResponse> Login(string email, string password) =>
            Send<LoginResponse>(HttpMethod.Post, "/api/user/login", new { email, password });

        public static async Task<bool> ValidateToken(string userId, string token) =>
            (bool)(await Send<JsonObject>(HttpMethod.Post, "/api/user/token/validate", new { userId, token }))["valid"]!;

        public static Task<ValidateUserResponse> ValidateUser(Session session) =>
            Send<ValidateUserResponse>(HttpMethod.Post, "/api/user/validate", new { session.userId, session.token });

        public static Task UserUpdate(Session session, string email, string firstName, string lastName, string address1, string address2, string city, string state, string zip, string phone) =>
            Send<JsonObject>(HttpMethod.Post, "/api/user/update", new { session.userId, session.token, email, firstName, lastName, address1, address2, city, state, zip, phone });

        public static async Task<Session> AuthorizeOAuth(AuthorizeOAuthRequest request, string? marketRef = null)
        {
            // A missing marketRef is sent as an empty query value rather than left out.
            var response = await Send<LoginResponse>(HttpMethod.Post, $"/api/user/oauth?marketRef={Uri.EscapeDataString(marketRef ?? "")}", request);
            return new Session(response.userId, response.token);
        }

        public static Task AddPushId(Session session, string pushToken, PushIdType type) =>
            Send<JsonObject>(HttpMethod.Post, "/api/user/push", new AddPushIdRequest { userId = session.userId, token = session.token, deviceId = pushToken, type = (int)type });

        public static Task DeleteAccount(string userId, string token) =>
            Send<JsonObject>(HttpMethod.Post, "/api/user/delete", new { userId, token });

        /// <summary>An address of the service's site that signs the user in, then opens the path.</summary>
        public static string AutorizeWebUrl(string userId, string token, string path) =>
            $"https://{Host}/api/user/token/login?user={Uri.EscapeDataString(userId ?? "")}&token={Uri.EscapeDataString(token ?? "")}&destination={Uri.EscapeDataString(path)}";

        public static Task<CheckPromoResponse> CheckPromo(CheckPromoRequest request) =>
            Send<CheckPromoResponse>(HttpMethod.Post, "/api/promo/check", request);

        public static Task<SubmitResponse> Submit(SubmitRequest request) =>
            Send<SubmitResponse>(HttpMethod.Post, "/api/order/submit", request);

        public static Task<MinTotalResponse> MinTotal() =>
            Send<MinTotalResponse>(HttpMethod.Get, "/api/order/min-total");
    }

    public static class MisalioDevice
    {
        public enum PlatformId
        {
            iOS,
            GooglePlay,
            Amazon,
            MauiAndroid,
        }

        /// <summary>
        /// Holds iOS, the first member, until Init sets it.
        /// </summary>
        public static PlatformId RuntimePlatform { get; private set; }

        public static void Init(PlatformId platform) => RuntimePlatform = platform;
    }

    public class CheckoutParams
    {
        /// <summary>The session and the user's details as the service has them; the sign-in profiles are not needed past the sign-in.</summary>
        public CheckoutParams(Session session, ValidateUserResponse payload, Services.GoogleHelperUserProfile? googleProfile, Services.FacebookUserProfile? facebookProfile)
        {
            // The two sign-in profiles are not kept.
            Session = session;
            Payload = payload;
        }

        public Session Session { get; }
        /// <summary>
        /// Settable so that a refresh of the user's details, as checkout step 2 does, is seen by
        /// the other steps sharing this object.
        /// </summary>
        public ValidateUserResponse Payload { get; set; }
    }
}
