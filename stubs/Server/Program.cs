// Stand-in for the maker's servers (sign-in, PSD conversion, material, force-update): one local program.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Server;
using StbImageWriteSharp;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
Site.Port = builder.Configuration.GetValue("HttpPort", 8090);
Site.DataDir = builder.Configuration.GetValue("DataDir", "/tmp/studio-server/data");
Site.LatestAppVersion = builder.Configuration.GetValue("LatestAppVersion", "1.0.0");
Directory.CreateDirectory(Site.DataDir);
var cert = Site.MakeCertificate();
// The run script makes this machine trust the certificate, as the real servers' certificates are trusted.
File.WriteAllText(Path.Combine(Site.DataDir, "server.crt"), cert.ExportCertificatePem());
builder.WebHost.ConfigureKestrel(k =>
{
    k.Limits.MaxRequestBodySize = null;
    k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(cert));
    k.Listen(IPAddress.Loopback, Site.Port);
});
var app = builder.Build();
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Host}{ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode} {ctx.Items["note"]}");
});
app.MapGet("/ping", () => "ok");
app.MapGet("/files/{**path}", (string path) =>
{
    string full = Path.GetFullPath(Path.Combine(Site.DataDir, path));
    return full.StartsWith(Site.DataDir + "/") && File.Exists(full) ? Results.File(full, "application/octet-stream") : Results.NotFound();
});
Login.Map(app);
Psd.Map(app);
Material.Map(app);
Material.Build();
Console.WriteLine($"server: https://127.0.0.1:443 ({string.Join(", ", Site.Hosts)}), http://127.0.0.1:{Site.Port}, data {Site.DataDir}");
app.Run();

namespace Server
{
    static class Site
    {
        public static readonly string[] Hosts =
        {
            "id.login.example", "id-staging.login.example", "scan.login.example",
            "psd.convert.example", "psd-staging.convert.example", "test.material.example", "api.material.example"
        };
        public static int Port;
        public static string DataDir, LatestAppVersion;

        public static string FileUrl(string relPath) => $"http://127.0.0.1:{Port}/files/{relPath}";

        public static void Note(HttpContext ctx, string note) => ctx.Items["note"] = note;

        public static async Task<IFormCollection> Form(HttpRequest r) => r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;

        public static string Token(int bytes = 16) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        public static byte[] Hash(string s) => SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(s));

        public static string Md5(byte[] data) => Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();

        public static byte[] Png(byte[] rgba, int w, int h)
        {
            using var ms = new MemoryStream();
            new ImageWriter().WritePng(rgba, w, h, ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        // A 5x5 mirrored pattern in a colour taken from the seed's hash.
        public static byte[] Identicon(string seed, int size)
        {
            byte[] h = Hash(seed);
            var rgba = new byte[size * size * 4];
            int cell = size / 6, margin = (size - cell * 5) / 2;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    int cx = (x - margin) / cell, cy = (y - margin) / cell;
                    bool inside = x >= margin && y >= margin && cx < 5 && cy < 5;
                    bool on = inside && (h[3 + cy * 3 + Math.Min(cx, 4 - cx)] & 1) == 1;
                    int i = (y * size + x) * 4;
                    rgba[i] = on ? h[0] : (byte)240;
                    rgba[i + 1] = on ? h[1] : (byte)240;
                    rgba[i + 2] = on ? h[2] : (byte)240;
                    rgba[i + 3] = 255;
                }
            return Png(rgba, size, size);
        }

        public static X509Certificate2 MakeCertificate()
        {
            using var rsa = RSA.Create(2048);
            var req = new CertificateRequest("CN=studio stand-in server", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            foreach (var h in Hosts) san.AddDnsName(h);
            san.AddIpAddress(IPAddress.Loopback);
            req.CertificateExtensions.Add(san.Build());
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var cert = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
        }
    }
}
