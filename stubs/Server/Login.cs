// Stand-in for the sign-in service: SMS code login and QR code login.
using System.Collections.Concurrent;
using QRCoder;

namespace Server
{
    static class Login
    {
        static readonly ConcurrentDictionary<string, string> codes = new();
        static readonly ConcurrentDictionary<string, Qr> qr = new();

        class Qr
        {
            public string Sig, ScanSig;
            public readonly TaskCompletionSource Scanned = new(TaskCreationOptions.RunContinuationsAsynchronously);
            public readonly TaskCompletionSource<string> Accepted = new(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        static async Task<bool> Waited(Task phone) => await Task.WhenAny(phone, Task.Delay(TimeSpan.FromSeconds(60))) == phone;

        static string UserId(string seed) => (BitConverter.ToUInt32(Site.Hash(seed), 0) % 900000000 + 100000000).ToString();

        // The user of a mobile number, the same for the SMS and the QR login.
        static (string id, string name) MobileUser(string mobile) => (UserId("mobile:" + mobile), "用户" + mobile.Substring(7));

        static string Avatar(string userId) => $"http://127.0.0.1:{Site.Port}/avatar/{userId}.png";

        static IResult Refuse(HttpContext ctx, int result, string msg)
        {
            Site.Note(ctx, "refused: " + msg);
            return Results.Json(new Dictionary<string, object> { ["result"] = result, ["error_msg"] = msg });
        }

        static bool Digits(string s, int n) => s != null && s.Length == n && s.All(char.IsAsciiDigit);

        public static void Map(WebApplication app)
        {
            app.MapPost("/rest/app/login/sms/send", async (HttpContext ctx) =>
            {
                var f = await Site.Form(ctx.Request);
                string mobile = f["mobile"];
                if (!Digits(mobile, 11)) return Refuse(ctx, 100110, "手机号格式不正确");
                string code = Random.Shared.Next(1000000).ToString("D6");
                codes[mobile] = code;
                Site.Note(ctx, $"mobile {mobile} type {f["type"]} code {code}");
                return Results.Json(new { result = 0 });
            });
            app.MapPost("/rest/app/login/mobileCode", async (HttpContext ctx) =>
            {
                var f = await Site.Form(ctx.Request);
                string mobile = f["mobile"], code = f["code"];
                if (!Digits(mobile, 11)) return Refuse(ctx, 100110, "手机号格式不正确");
                if (!Digits(code, 6)) return Refuse(ctx, 100111, "验证码格式不正确");
                if (!codes.TryGetValue(mobile, out var sent)) return Refuse(ctx, 100112, "请先获取验证码");
                if (sent != code) return Refuse(ctx, 100113, "验证码错误");
                codes.TryRemove(mobile, out _);
                var (id, name) = MobileUser(mobile);
                Site.Note(ctx, $"mobile {mobile} deviceType {ctx.Request.Query["deviceType"]} -> user {id}");
                return Results.Json(new
                {
                    result = 0, mobile, userid = id, username = name,
                    acPasstoken = Site.Token(), avatar = Avatar(id)
                });
            });
            app.MapGet("/avatar/{id}.png", (string id) => Results.File(Site.Identicon(id, 120), "image/png"));
            app.MapPost("/rest/pc-direct/qr/start", (HttpContext ctx) =>
            {
                string token = Site.Token();
                qr[token] = new Qr { Sig = Site.Token(8) };
                using var data = new QRCodeGenerator().CreateQrCode(token, QRCodeGenerator.ECCLevel.M);
                Site.Note(ctx, "token " + token);
                return Results.Json(new
                {
                    result = 0, imageData = Convert.ToBase64String(new PngByteQRCode(data).GetGraphic(6)),
                    qrLoginToken = token, qrLoginSignature = qr[token].Sig
                });
            });
            // The PC's part: each answer is held until the phone has done its part, or about 60 s.
            app.MapGet("/rest/pc-direct/qr/scanResult", async (HttpContext ctx, string qrLoginToken, string qrLoginSignature) =>
            {
                if (qrLoginToken == null || !qr.TryGetValue(qrLoginToken, out var s) || s.Sig != qrLoginSignature)
                    return Refuse(ctx, 100201, "二维码已失效,请刷新");
                if (!await Waited(s.Scanned.Task)) return Refuse(ctx, 100203, "二维码已过期,请刷新");
                Site.Note(ctx, "scanned " + qrLoginToken);
                return Results.Json(new { result = 0, qrLoginSignature = s.ScanSig });
            });
            app.MapGet("/rest/pc-direct/qr/acceptResult", async (HttpContext ctx, string qrLoginToken, string qrLoginSignature) =>
            {
                if (qrLoginToken == null || !qr.TryGetValue(qrLoginToken, out var s) || s.ScanSig == null || s.ScanSig != qrLoginSignature)
                    return Refuse(ctx, 100202, "登录未确认,请重新扫码");
                if (!await Waited(s.Accepted.Task)) return Refuse(ctx, 100204, "登录未确认,请重新扫码");
                qr.TryRemove(qrLoginToken, out _);
                string mobile = s.Accepted.Task.Result;
                var (id, name) = MobileUser(mobile);
                Site.Note(ctx, $"accepted {qrLoginToken} mobile {mobile} -> user {id}");
                return Results.Json(new
                {
                    result = 0, userId = id, ac_username = name,
                    acPasstoken = Site.Token(), ac_userimg = Avatar(id)
                });
            });
            // The phone's part: it scans the code (the token the QR image holds), then the signed-in user accepts.
            app.MapPost("/rest/pc-direct/qr/phone/scan", async (HttpContext ctx) =>
            {
                string token = (await Site.Form(ctx.Request))["qrLoginToken"];
                if (token == null || !qr.TryGetValue(token, out var s)) return Refuse(ctx, 100201, "二维码已失效,请刷新");
                lock (s) s.ScanSig ??= Site.Token(8);
                s.Scanned.TrySetResult();
                Site.Note(ctx, "phone scanned " + token);
                return Results.Json(new { result = 0 });
            });
            app.MapPost("/rest/pc-direct/qr/phone/accept", async (HttpContext ctx) =>
            {
                var f = await Site.Form(ctx.Request);
                string token = f["qrLoginToken"], mobile = f["mobile"];
                if (token == null || !qr.TryGetValue(token, out var s) || s.ScanSig == null) return Refuse(ctx, 100202, "请先扫码");
                if (!Digits(mobile, 11)) return Refuse(ctx, 100110, "手机号格式不正确");
                s.Accepted.TrySetResult(mobile);
                Site.Note(ctx, $"phone accepted {token} mobile {mobile}");
                return Results.Json(new { result = 0 });
            });
        }
    }
}
