// Stand-in for the Misalio web API: books and prices from books.json, users, tokens, orders and
// promo codes in memory; PayPal's return to the service records the PayPal account it names. Errors
// are answered as {"error": "..."} with a 4xx status.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace MisalioServer;

public static class Server
{
    record User(string UserId, string Email, string? Password)
    {
        public JsonObject Data { get; } = new() { ["email"] = Email, ["paypalEmailConfirmed"] = false };
    }

    /// <summary>Builds the server on the address (http://127.0.0.1:port), with the books data file.</summary>
    public static WebApplication Create(string url, string? dataFile = null)
    {
        var data = JsonNode.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "books.json")))!.AsObject();
        var users = new ConcurrentDictionary<string, User>();
        var tokens = new ConcurrentDictionary<string, string>();
        var orderNumber = 1000;

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var app = builder.Build();

        static IResult Error(int status, string message) => Results.Json(new JsonObject { ["error"] = message }, statusCode: status);
        static string S(JsonNode? node, string key) => (string?)node?[key] ?? "";
        User? UserOf(JsonNode? body) =>
            tokens.TryGetValue(S(body, "token"), out var userId) && userId == S(body, "userId") ? users.Values.FirstOrDefault(u => u.UserId == userId) : null;
        Session SignIn(User user)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = user.UserId;
            return new Session(user.UserId, token);
        }
        User NewUser(string email, string? password) => users[email.ToLowerInvariant()] = new User($"u{users.Count + 1}", email, password);

        JsonObject? Book(string isbn) => data["books"]!.AsArray().Select(b => b!.AsObject())
            .FirstOrDefault(b => S(b, "isbn13") == isbn || S(b, "isbn10").Equals(isbn, StringComparison.OrdinalIgnoreCase));
        double Price(JsonObject book, string condition, string edition, bool first)
        {
            var basePrice = (double?)book["prices"]?[condition] ?? 0;
            var factor = (double?)data["editions"]?[edition] ?? 0;
            return basePrice <= 0 ? 0 : Math.Round(basePrice * factor + (first ? (double)data["firstBookBonus"]! : 0), 2);
        }
        JsonObject? Promo(string? code) => data["promos"]!.AsArray().Select(p => p!.AsObject())
            .FirstOrDefault(p => S(p, "code").Equals(code ?? "", StringComparison.OrdinalIgnoreCase));
        static JsonObject Result(string status, string text, JsonObject? payload = null) =>
            new() { ["result"] = new JsonObject { ["status"] = status, ["text"] = text, ["payload"] = payload } };

        app.MapGet("/api/ping", () => new JsonObject { ["status"] = "ok" });

        app.MapPost("/api/user/register", (JsonObject body) =>
        {
            var email = S(body, "email");
            if (!email.Contains('@') || S(body, "password").Length == 0)
                return Error(400, "Email and password are required");
            if (users.ContainsKey(email.ToLowerInvariant()))
                return Error(409, "A user with this email already exists");
            NewUser(email, S(body, "password"));
            return Results.Json(new JsonObject());
        });

        app.MapPost("/api/user/login", (JsonObject body) =>
            users.TryGetValue(S(body, "email").ToLowerInvariant(), out var user) && user.Password != null && user.Password == S(body, "password")
                ? Results.Json(SignIn(user))
                : Error(401, "Wrong email or password"));

        app.MapPost("/api/user/token/validate", (JsonObject body) => new JsonObject { ["valid"] = UserOf(body) != null });

        app.MapPost("/api/user/validate", (JsonObject body) => UserOf(body) is { } user
            ? Results.Json(new JsonObject
            {
                ["data"] = user.Data.DeepClone(),
                ["meta"] = new JsonObject { ["paypalIdentityUrl"] = $"/paypal/process/identity?user={user.UserId}" },
            })
            : Error(401, "Please sign in again"));

        app.MapPost("/api/user/update", (JsonObject body) =>
        {
            if (UserOf(body) is not { } user)
                return Error(401, "Please sign in again");
            foreach (var key in new[] { "email", "firstName", "lastName", "address1", "address2", "city", "state", "zip", "phone" })
                user.Data[key] = S(body, key);
            return Results.Json(new JsonObject());
        });

        app.MapPost("/api/user/oauth", (JsonObject body) =>
        {
            var email = S(body, "email");
            var key = email.Length > 0 ? email : $"{S(body, "provider")}:{S(body, "socialId")}";
            if (S(body, "socialId").Length == 0)
                return Error(400, "The sign-in was not completed");
            var user = users.TryGetValue(key.ToLowerInvariant(), out var found) ? found : NewUser(key, null);
            user.Data["firstName"] ??= (string?)body["given_name"];
            user.Data["lastName"] ??= (string?)body["family_name"];
            return Results.Json(SignIn(user));
        });

        // Where PayPal sends the user back after the sign-in: the PayPal account it names is the user's, confirmed.
        app.MapGet("/paypal/process/identity", (string user, string? email) =>
        {
            if (users.Values.FirstOrDefault(u => u.UserId == user) is not { } found)
                return Error(404, "Please sign in again");
            if (email == null || !email.Contains('@'))
                return Error(400, "The PayPal sign-in was not completed");
            found.Data["paypalEmail"] = email;
            found.Data["paypalEmailConfirmed"] = true;
            return Results.Content($"<html><body><p>PayPal account {System.Net.WebUtility.HtmlEncode(email)} confirmed</p></body></html>", "text/html");
        });

        app.MapPost("/api/user/push", (JsonObject body) => UserOf(body) != null ? Results.Json(new JsonObject()) : Error(401, "Please sign in again"));

        app.MapPost("/api/user/delete", (JsonObject body) =>
        {
            if (UserOf(body) is not { } user)
                return Error(401, "Please sign in again");
            users.TryRemove(user.Email.ToLowerInvariant(), out _);
            return Results.Json(new JsonObject());
        });

        app.MapGet("/api/book", (string isbn, bool first) =>
        {
            if (Book(isbn) is not { } book)
                return Error(404, $"Isbn {isbn} not found");
            var offers = new JsonArray();
            foreach (var condition in book["prices"]!.AsObject().Select(p => p.Key))
                foreach (var edition in data["editions"]!.AsObject().Select(e => e.Key))
                    offers.Add(new JsonObject { ["condition"] = condition, ["edition"] = edition, ["price"] = Price(book, condition, edition, first) });
            return Results.Json(new JsonObject
            {
                ["isbn13"] = S(book, "isbn13"), ["isbn10"] = S(book, "isbn10"), ["title"] = S(book, "title"), ["imageUrl"] = S(book, "imageUrl"), ["offers"] = offers,
            });
        });

        app.MapPost("/api/promo/check", (JsonObject body) =>
        {
            var code = S(body, "code");
            if (Promo(code) is not { } promo)
                return Result("error", $"Promo code {code} is not valid");
            if ((double?)body["orderTotal"] < (double)promo["minTotal"]!)
                return Result("error", $"Promo code {code} needs an order of ${(double)promo["minTotal"]!:0.00} or more");
            return Result("ok", "", new JsonObject { ["bonusId"] = S(promo, "code"), ["bonusAmount"] = (double)promo["amount"]! });
        });

        app.MapGet("/api/order/min-total", () => Result("ok", "", new JsonObject { ["minOrderTotal"] = (double)data["minOrderTotal"]! }));

        app.MapPost("/api/order/submit", (JsonObject body) =>
        {
            if (UserOf(body) == null)
                return Results.Json(Result("error", "Please sign in again"));
            if (S(body, "payType") == "paypal" && S(body, "paypalEmail").Length == 0)
                return Results.Json(Result("error", "A PayPal account is required"));
            double total = 0;
            foreach (var product in body["products"]?.AsArray() ?? [])
            {
                if (Book(S(product, "isbn13")) is not { } book)
                    return Results.Json(Result("error", $"Isbn {S(product, "isbn13")} not found"));
                total += Price(book, S(product, "condition"), S(product, "edition"), (int?)product!["level"] == 1) * ((int?)product["qty"] ?? 0);
            }
            if (total < (double)data["minOrderTotal"]!)
                return Results.Json(Result("error", $"The minimum order total is ${(double)data["minOrderTotal"]!:0.00}"));
            var orderId = $"M{Interlocked.Increment(ref orderNumber)}";
            return Results.Json(Result("ok", "", new JsonObject { ["orderId"] = orderId, ["shipBy"] = DateTime.UtcNow.AddDays(7).ToString("yyyy-MM-dd") }));
        });

        return app;
    }

    record Session(string userId, string token);
}
