// Stand-in for the sign-in service: SMS code login and QR code login.
using System.Collections.Concurrent;
using QRCoder;

namespace Server
{
    static class Login
    {
        static readonly ConcurrentDictionary<string, string> codes = new();
        static readonly ConcurrentDictionary<string, (string sig, string scanSig)> qr = new();

        static string UserId(string seed) => (BitConverter.ToUInt32(Site.Hash(seed), 0) % 900000000 + 100000000).ToString();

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
                string id = UserId("mobile:" + mobile);
                Site.Note(ctx, $"mobile {mobile} deviceType {ctx.Request.Query["deviceType"]} -> user {id}");
                return Results.Json(new
                {
                    result = 0, mobile, userid = id, username = "用户" + mobile.Substring(7),
                    acPasstoken = Site.Token(), avatar = Avatar(id)
                });
            });
            app.MapGet("/avatar/{id}.png", (string id) => Results.File(Site.Identicon(id, 120), "image/png"));
            app.MapPost("/rest/pc-direct/qr/start", (HttpContext ctx) =>
            {
                string token = Site.Token(), sig = Site.Token(8);
                qr[token] = (sig, null);
                using var data = new QRCodeGenerator().CreateQrCode(token, QRCodeGenerator.ECCLevel.M);
                Site.Note(ctx, "token " + token);
                return Results.Json(new
                {
                    result = 0, imageData = Convert.ToBase64String(new PngByteQRCode(data).GetGraphic(6)),
                    qrLoginToken = token, qrLoginSignature = sig
                });
            });
            app.MapGet("/rest/pc-direct/qr/scanResult", async (HttpContext ctx, string qrLoginToken, string qrLoginSignature) =>
            {
                if (qrLoginToken == null || !qr.TryGetValue(qrLoginToken, out var s) || s.sig != qrLoginSignature)
                    return Refuse(ctx, 100201, "二维码已失效,请刷新");
                // The phone scans the code a moment later; the request is held until then.
                await Task.Delay(1000);
                string scanSig = s.scanSig ?? Site.Token(8);
                qr[qrLoginToken] = (s.sig, scanSig);
                Site.Note(ctx, "scanned " + qrLoginToken);
                return Results.Json(new { result = 0, qrLoginSignature = scanSig });
            });
            app.MapGet("/rest/pc-direct/qr/acceptResult", (HttpContext ctx, string qrLoginToken, string qrLoginSignature) =>
            {
                if (qrLoginToken == null || !qr.TryGetValue(qrLoginToken, out var s) || s.scanSig == null || s.scanSig != qrLoginSignature)
                    return Refuse(ctx, 100202, "登录未确认,请重新扫码");
                qr.TryRemove(qrLoginToken, out _);
                string id = UserId("qr:" + qrLoginToken);
                Site.Note(ctx, $"accepted {qrLoginToken} -> user {id}");
                return Results.Json(new
                {
                    result = 0, userId = id, ac_username = "扫码用户" + id.Substring(id.Length - 4),
                    acPasstoken = Site.Token(), ac_userimg = Avatar(id)
                });
            });
        }
    }
}
