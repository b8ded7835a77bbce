// Stand-in for the material service and the app force-update check.
using System.IO.Compression;
using System.Text;
using System.Text.Json;

namespace Server
{
    static class Material
    {
        record Item(int id, string name, int version, string md5, string zip, string cover);

        static readonly List<Item> items = new();

        // A couple of materials, each a zip (config.json and Icon.png) and a cover image.
        public static void Build()
        {
            string dir = Path.Combine(Site.DataDir, "material");
            Directory.CreateDirectory(dir);
            foreach (var (id, name) in new[] { (52161, "星星发卡"), (52162, "猫耳头饰") })
            {
                using var ms = new MemoryStream();
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    void Add(string entry, byte[] data)
                    {
                        var e = zip.CreateEntry(entry);
                        e.LastWriteTime = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
                        using var s = e.Open();
                        s.Write(data);
                    }
                    Add("config.json", JsonSerializer.SerializeToUtf8Bytes(new { id, name, version = 1 }));
                    Add("Icon.png", Site.Identicon("material:" + id, 64));
                }
                string zipName = $"res_{id}_v1.zip", coverName = $"cover_{id}.png";
                File.WriteAllBytes(Path.Combine(dir, zipName), ms.ToArray());
                File.WriteAllBytes(Path.Combine(dir, coverName), Site.Identicon("cover:" + id, 128));
                items.Add(new Item(id, name, 1, Site.Md5(ms.ToArray()), zipName, coverName));
            }
        }

        static object[] Cdn(string file) => new object[]
        {
            new { cdn = $"http://127.0.0.1:{Site.Port}", url = Site.FileUrl("material/" + file) },
            new { cdn = $"http://127.0.0.1:{Site.Port}/mirror", url = $"http://127.0.0.1:{Site.Port}/mirror/material/{file}" }
        };

        static IResult Refuse(HttpContext ctx, string msg, int result = 0)
        {
            Site.Note(ctx, "refused: " + msg);
            return Results.Json(new { result, error_msg = msg });
        }

        static int[] Version(string v) => (v ?? "").TrimStart('v', 'V').Split('.').Select(p => int.TryParse(p, out int n) ? n : 0).Concat(new[] { 0, 0, 0 }).Take(3).ToArray();

        public static void Map(WebApplication app)
        {
            app.MapGet("/mirror/material/{file}", (string file) =>
            {
                string path = Path.Combine(Site.DataDir, "material", Path.GetFileName(file));
                return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
            });
            app.MapPost("/rest/zt/material/briefs", async (HttpContext ctx) =>
            {
                var f = await Site.Form(ctx.Request);
                if (string.IsNullOrEmpty(f["kpn"]) || f["subBiz"] != "VIRTUAL_LIVE") return Refuse(ctx, "kpn/subBiz missing or unknown");
                Site.Note(ctx, $"author {f["authorId"]} appver {f["appver"]} did {f["did"]}: {items.Count} materials");
                return Results.Json(new
                {
                    result = 1, host = $"http://127.0.0.1:{Site.Port}",
                    groupMaterials = new[] { new { groupId = 1, version = 1, groupType = 1, material = items.Select(i => new { i.id, checksum = i.md5 }) } }
                });
            });
            app.MapPost("/rest/zt/material/multi", async (HttpContext ctx) =>
            {
                var f = await Site.Form(ctx.Request);
                int[] ids;
                try { ids = JsonSerializer.Deserialize<int[]>(f["ids"].ToString()); }
                catch (JsonException) { return Refuse(ctx, "ids must be a JSON array of ids"); }
                if (string.IsNullOrEmpty(f["kpn"]) || ids == null) return Refuse(ctx, "kpn or ids missing");
                var found = items.Where(i => ids.Contains(i.id)).ToList();
                Site.Note(ctx, $"ids [{string.Join(",", ids)}]: {found.Count} found");
                return Results.Json(new
                {
                    result = 1, host = $"http://127.0.0.1:{Site.Port}",
                    materialList = found.Select(i => new { i.id, i.name, i.version, i.md5, checksum = i.md5, cover = Cdn(i.cover), resource = Cdn(i.zip) })
                });
            });
            app.MapPost("/rest/app/upgrade/check", async (HttpContext ctx) =>
            {
                var f = await Site.Form(ctx.Request);
                if (string.IsNullOrEmpty(f["appver"])) return Refuse(ctx, "appver missing", 1);
                int[] have = Version(f["appver"]), latest = Version(Site.LatestAppVersion);
                bool older = have.Zip(latest).Select(p => p.First.CompareTo(p.Second)).FirstOrDefault(c => c != 0) < 0;
                Site.Note(ctx, $"kpn {f["kpn"]} appver {f["appver"]} latest {Site.LatestAppVersion}: {(older ? "update" : "current")}");
                var release = older ? new
                {
                    version = "v" + string.Join(".", latest), versionCode = latest[0] * 1000000 + latest[1] * 1000 + latest[2],
                    title = "发现新版本", message = $"v{string.Join(".", latest)} 已发布,请更新",
                    downloadUrl = Site.FileUrl("update/notes.txt"), useMarket = false, forceUpdate = have[0] < latest[0], silentUpdate = false
                } : null;
                if (older) File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Site.DataDir, "update")).FullName, "notes.txt"), release.message + "\n");
                return Results.Json(new { result = 0, canUpgrade = older, releaseInfo = release, betaInfo = (object)null });
            });
        }
    }
}
