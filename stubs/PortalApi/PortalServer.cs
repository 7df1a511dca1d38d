// Stand-in for the portal API server, built for running the app here: hosting on 127.0.0.1,
// routing, bearer-name auth, the reply envelope and small JSON helpers. The handlers are in
// Status.cs, BedPoll.cs and Messaging.cs.
using System.Globalization;
using System.Net;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PortalApi;

/// <summary>
/// In-memory portal API. Every request runs under lock(Data), so a test reading Data between
/// requests sees a settled state.
/// </summary>
public sealed partial class PortalServer : IAsyncDisposable
{
    const string Root = "/m-PortalApi/api/";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    readonly Dictionary<string, Func<Call, JObject>> routes;
    WebApplication? app;

    /// <summary>Base URL of the API, ending in a slash, e.g. http://127.0.0.1:41234/m-PortalApi/api/.</summary>
    public string BaseUrl { get; private set; } = "";

    /// <summary>The live data, first loaded from seed.json beside the assembly.</summary>
    public JObject Data { get; }

    PortalServer(JObject data)
    {
        Data = data;
        routes = new(StringComparer.OrdinalIgnoreCase)
        {
            ["UserIdentity/GetUserIdentityData"] = UserIdentity,
            ["Forms/GetSubForms"] = SubForms,
            ["View/GetViews"] = Views,
            ["View/GetViewDetails"] = ViewDetails,
            ["ServiceStatus/GetServiceStatus"] = ServiceStatus,
            ["ServiceStatus/UpdateServiceStatus"] = UpdateServiceStatus,
            ["FacilityType/GetFacilityTypesForBedPoll"] = FacilityTypes,
            ["Region/GetRegionsForBedPoll"] = Regions,
            ["BedPoll/GetBedPollCensusDashBoardByResourceType"] = CensusDashboard,
            ["BedPoll/GetBedPollCensusDashboard"] = CensusDashboard,
            ["BedPoll/GetBedPollCensus"] = Census,
            ["BedPoll/SaveFacilityCensusData"] = SaveFacilityCensus,
            ["BedPoll/SaveCensusData"] = SaveCensus,
            ["Messaging/GetNotifications"] = Notifications,
            ["Messaging/GetNotificationById"] = NotificationById,
            ["Messaging/CreateNotificationUpdate"] = CreateNotificationUpdate,
            ["Messaging/GetNotificationGroups"] = Groups,
            ["Messaging/GetNotificationMembers"] = Members,
            ["Messaging/CreateNotification"] = CreateNotification,
            ["Messaging/GetNotificationCategories"] = Categories,
            ["Messaging/GetNotificationDeliveryMethods"] = DeliveryMethods,
            ["Messaging/GetNotificationHistory"] = NotificationHistory,
        };
    }

    /// <summary>
    /// Starts a server with a fresh copy of the seed on the port of <paramref name="url"/>
    /// (0 picks a free one), always bound to 127.0.0.1.
    /// </summary>
    public static Task<PortalServer> StartAsync(string url) => StartAsync(url, false);

    internal static async Task<PortalServer> StartAsync(string url, bool console)
    {
        var port = new Uri(url).Port;
        var dir = Path.GetDirectoryName(typeof(PortalServer).Assembly.Location);
        var seed = Path.Combine(string.IsNullOrEmpty(dir) ? AppContext.BaseDirectory : dir, "seed.json");
        var server = new PortalServer((JObject)Parse(File.ReadAllText(seed)));

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = [] });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
        if (!console)
        {
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
        }
        var app = builder.Build();
        app.MapPost(Root + "{**path}", (HttpContext ctx, string path) => server.HandleAsync(ctx, path));
        await app.StartAsync();

        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        server.app = app;
        server.BaseUrl = address.TrimEnd('/') + Root;
        return server;
    }

    internal Task WaitForShutdownAsync() => app!.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        if (app != null)
        {
            await app.StopAsync();
            await app.DisposeAsync();
            app = null;
        }
    }

    async Task HandleAsync(HttpContext ctx, string path)
    {
        if (!routes.TryGetValue(path, out var handler))
        {
            ctx.Response.StatusCode = 404;
            return;
        }
        JObject? user;
        lock (Data)
        {
            user = Authenticate(ctx.Request.Headers.Authorization.ToString());
        }
        if (user == null)
        {
            ctx.Response.StatusCode = 401;
            return;
        }

        string text;
        using (var reader = new StreamReader(ctx.Request.Body))
        {
            text = await reader.ReadToEndAsync();
        }
        JObject reply;
        try
        {
            var body = Parse(text) as JObject ?? throw new JsonReaderException("The body is not a JSON object");
            lock (Data)
            {
                reply = handler(new Call(user, body, path));
            }
        }
        catch (Exception e) when (e is JsonException or FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            ctx.Response.StatusCode = 400;
            return;
        }
        ctx.Response.ContentType = "application/json";
        await ctx.Response.WriteAsync(reply.ToString(Formatting.None));
    }

    /// <summary>The bearer token is the user's name, e.g. "Bearer alice".</summary>
    JObject? Authenticate(string header)
    {
        const string scheme = "Bearer ";
        if (!header.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            return null;
        var name = header.Substring(scheme.Length).Trim();
        return name.Length == 0 ? null : List("Users").FirstOrDefault(u => Str(u, "UserName") == name);
    }

    /// <summary>Reads JSON keeping dates as the strings they are.</summary>
    static JToken Parse(string text)
    {
        using var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
        var token = JToken.ReadFrom(reader);
        if (reader.Read())
        {
            throw new JsonReaderException("Unexpected text after the JSON value");
        }
        return token;
    }

    sealed record Call(JObject User, JObject Body, string Path)
    {
        /// <summary>The request's Data member (View/GetViews sends it as lowercase "data").</summary>
        public JToken? D => Get(Body, "Data");
    }

    sealed class QuietLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    #region Envelope

    JObject Ok(Call c, JToken data, string? message = null) => Reply(c, "Success", message, data);

    /// <summary>
    /// A failure with a short message; the part after "&lt;br /&gt;" is the detail the app cuts off.
    /// Endpoints whose Data the app reads as a bool pass false.
    /// </summary>
    JObject Fail(Call c, string message, JToken? data = null) => Reply(c, "Failure", message + "<br />" + c.Path, data);

    static JObject Reply(Call c, string ack, string? message, JToken? data)
    {
        var requestId = Str(c.Body, "RequestId");
        return new JObject
        {
            ["AcknowledgeType"] = ack,
            ["Message"] = message,
            ["MessageType"] = message == null ? null : ack == "Success" ? "Information" : "Error",
            ["ResponseId"] = string.IsNullOrEmpty(requestId) ? Guid.NewGuid().ToString() : requestId,
            ["SessionToken"] = null,
            ["Data"] = data ?? JValue.CreateNull(),
            ["TotalRecords"] = data is JArray a ? a.Count : data is JObject ? 1 : 0,
        };
    }

    #endregion

    #region Helpers

    /// <summary>A member of an object, by case-insensitive name; null for anything else.</summary>
    static JToken? Get(JToken? o, string name) => (o as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);

    /// <summary>A value as text; an object or array where a value belongs is malformed input.</summary>
    static string? Str(JToken? t) => t switch
    {
        null => null,
        JValue { Value: null } => null,
        JValue v => Convert.ToString(v.Value, Inv),
        _ => throw new FormatException("A value was expected"),
    };

    static string? Str(JToken? o, string name) => Str(Get(o, name));

    static int? Int(JToken? o, string name) => int.TryParse(Str(o, name), NumberStyles.Integer, Inv, out var i) ? i : null;

    static bool Bool(JToken? o, string name) => bool.TryParse(Str(o, name), out var b) && b;

    static IEnumerable<JToken> Arr(JToken? t) => t as JArray ?? [];

    IEnumerable<JObject> List(string name) => Arr(Data[name]).OfType<JObject>();

    JObject? Find(string list, string key, string? value) =>
        value == null ? null : List(list).FirstOrDefault(o => Str(o, key) == value);

    static string FullName(JObject user) => $"{Str(user, "FirstName")} {Str(user, "LastName")}";

    static string Now() => DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss", Inv);

    static string Display(string? iso) =>
        DateTime.TryParse(iso, Inv, DateTimeStyles.None, out var d) ? d.ToString("MM/dd/yyyy hh:mm tt", Inv) : "";

    static void Bump(JObject o, string name) => o[name] = (Int(o, name) ?? 0) + 1;

    #endregion
}
