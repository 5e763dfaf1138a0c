/*
 * Builds the licensing services from in-memory configuration and checks the free fallback, a
 * server refusal during activation, and offline rejection of a key signed with the wrong key pair.
 * Each test gets its own temporary store directory, because xUnit creates a new class instance per
 * test, and Dispose deletes it afterwards. The refusal test answers a single HTTP request on a
 * local port, then compares what the client sent with how it reported the refusal.
 */
using System.Buffers.Text;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Infrastructure.Licensing;
using RenlaRa.Infrastructure.Licensing.Models;
using RenlaRa.Infrastructure.Licensing.Services;
using Xunit;

namespace RenlaRa.Tests.Licensing;

public sealed class LicensingTests : IDisposable
{
    private readonly DirectoryInfo _storeDir = Directory.CreateTempSubdirectory("renlara-license-");

    public void Dispose() => _storeDir.Delete(recursive: true);

    /// <summary>
    /// An empty server URL and public key are the defaults; each test supplies only the one it
    /// needs.
    /// </summary>
    private ServiceProvider BuildLicensing(string serverUrl = "", string publicKey = "")
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Licensing:ServerUrl"] = serverUrl,
                ["Licensing:PublicKey"] = publicKey,
                ["Licensing:StorageDirectory"] = _storeDir.FullName
            })
            .Build();
        return new ServiceCollection().AddLogging().AddLicensing(configuration).BuildServiceProvider();
    }

    [Fact]
    public async Task NoStoredLicense_RunsFree_AndDeniesProfessionalFeature()
    {
        using var provider = BuildLicensing();
        var license = provider.GetRequiredService<ILicenseService>();
        var gate = provider.GetRequiredService<IFeatureGateService>();

        await license.InitializeAsync();

        Assert.Equal(LicenseStatus.Free, license.GetStatus());
        Assert.Equal(LicenseTier.Free, gate.GetCurrentTier());
        // With no stored license the free tier still allows DataExport but not CloudAI.
        Assert.False(gate.IsFeatureEnabled(FeatureFlag.CloudAI));
        Assert.True(gate.IsFeatureEnabled(FeatureFlag.DataExport));
    }

    [Fact]
    public async Task ActivationRefusedByServer_StaysFree_AndSaysWhy()
    {
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Serves exactly one request with a 403 and a JSON refusal, then hands back the path and
        // body so the test can check what the client sent.
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var request = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            var refusal = """{"success":false,"errorCode":"LICENSE_REFUSED","message":"Key not recognised."}"""u8.ToArray();
            context.Response.StatusCode = 403;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(refusal);
            context.Response.Close();
            return (context.Request.Url!.AbsolutePath, request);
        });

        using var provider = BuildLicensing(serverUrl: $"http://127.0.0.1:{port}");
        var license = provider.GetRequiredService<ILicenseService>();
        await license.InitializeAsync();

        // Activation runs while the listener task waits; awaiting served afterwards ensures the
        // request has been handled.
        var result = await license.ActivateAsync("OL-ABCDE-FGHIJ-KLMNO-PQRST-UVWXY");

        var (path, body) = await served;
        Assert.Equal("/api/licenses/activate", path);
        Assert.Contains("OL-ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", body);
        Assert.False(result.Success);
        Assert.Equal("LICENSE_REFUSED", result.ErrorCode);
        Assert.Equal("Key not recognised.", result.Message);
        Assert.Equal(LicenseStatus.Free, license.GetStatus());
        Assert.False(provider.GetRequiredService<IFeatureGateService>().IsFeatureEnabled(FeatureFlag.CloudAI));
        // A refused activation must leave nothing in the license store.
        Assert.False(provider.GetRequiredService<ILicenseStore>().Exists());
    }

    // A key signed by a pair other than the configured public key is refused offline.
    [Fact]
    public async Task OfflineActivation_RefusesKeySignedForAnotherPublicKey()
    {
        using var configured = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        using var other = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var terms = new LicenseInfo { Id = "LIC-0001", Tier = LicenseTier.Professional, ExpiresAt = DateTimeOffset.UtcNow.AddDays(30) };

        // The configured key is the public half of configured, exported as base64
        // SubjectPublicKeyInfo; the license below is signed with other instead.
        using var provider = BuildLicensing(publicKey: Convert.ToBase64String(configured.ExportSubjectPublicKeyInfo()));
        var license = provider.GetRequiredService<ILicenseService>();
        await license.InitializeAsync();

        var foreign = await license.ActivateAsync(Sign(other, terms));
        Assert.Equal("OFFLINE_VALIDATION_FAILED", foreign.ErrorCode);
        Assert.Equal(LicenseStatus.Free, license.GetStatus());
        Assert.False(provider.GetRequiredService<IFeatureGateService>().IsFeatureEnabled(FeatureFlag.CloudAI));
    }

    private static string Sign(ECDsa key, LicenseInfo info)
    {
        // Web defaults serialize with camelCase names; the key is OL- followed by the base64url
        // payload, a dot, and the base64url ECDSA SHA-256 signature over those same payload bytes.
        var payload = JsonSerializer.SerializeToUtf8Bytes(info, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        return "OL-" + Base64Url.EncodeToString(payload) + "." + Base64Url.EncodeToString(key.SignData(payload, HashAlgorithmName.SHA256));
    }

    private static int FreePort()
    {
        // Binding to port 0 lets the OS pick an unused port, which is read back and released so
        // the HTTP listener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
