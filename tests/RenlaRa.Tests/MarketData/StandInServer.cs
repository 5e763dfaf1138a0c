using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace RenlaRa.Tests.MarketData;

/// <summary>
/// Runs a stand-in server from stubs/ (referenced by the test project) inside the test process,
/// on a free 127.0.0.1 port, and waits until it answers.
/// </summary>
internal static class StandInServer
{
    public static async Task<string> StartAsync(string assemblyName)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        var entryPoint = Assembly.Load(assemblyName).EntryPoint!;
        _ = Task.Run(() => entryPoint.Invoke(null, [new[] { url }]));

        using var http = new HttpClient();
        for (var attempt = 0; attempt < 100; attempt++)
        {
            try
            {
                await http.GetAsync(url);
                return url;
            }
            catch (HttpRequestException)
            {
                await Task.Delay(100);
            }
        }
        throw new TimeoutException($"{assemblyName} did not start at {url}");
    }
}
