// Stand-in for the portal API server, built for running the app here: `dotnet run [url]` serves
// it (url from args[0], else RM_PORTAL_URL, else http://127.0.0.1:5080) until it is stopped.
namespace PortalApi;

static class Program
{
    static async Task Main(string[] args)
    {
        var url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("RM_PORTAL_URL");
        await using var server = await PortalServer.StartAsync(string.IsNullOrEmpty(url) ? "http://127.0.0.1:5080" : url, true);
        Console.WriteLine($"PortalApi listening on {server.BaseUrl}");
        await server.WaitForShutdownAsync();
    }
}
