// Stand-in for the PSD conversion service: reads the PSD, makes the model and textures, reports progress.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;

namespace Server
{
    static class Psd
    {
        record Param(string psdStr, string uid, string paramStr);
        record Layer(string Name, int Top, int Left, int Bottom, int Right);
        class Case { public int Polls; public string Error; }

        static readonly ConcurrentDictionary<string, Case> cases = new();

        public static void Map(WebApplication app)
        {
            app.MapPost("/rest/psd/upload", async (HttpContext ctx) =>
            {
                Param p = null;
                byte[] psd = null;
                try
                {
                    p = await ctx.Request.ReadFromJsonAsync<Param>();
                    psd = Convert.FromBase64String(p.psdStr ?? "");
                }
                catch (Exception e) when (e is FormatException || e is System.Text.Json.JsonException) { }
                if (psd == null || psd.Length < 26 || Encoding.ASCII.GetString(psd, 0, 4) != "8BPS")
                {
                    Site.Note(ctx, "not a PSD");
                    return Results.Json(new { code = 0, msg = "ok", data = new { succ = 0, errorMsg = "上传的文件不是PSD文件" } });
                }
                string caseId = Guid.NewGuid().ToString("N");
                cases[caseId] = new Case { Error = Make(caseId, psd, out string info) };
                Site.Note(ctx, $"uid {p.uid} param {p.paramStr} case {caseId}: {info}");
                return Results.Json(new { code = 0, msg = "ok", data = new { succ = 1, errorMsg = "", caseId } });
            });
            app.MapGet("/rest/psd/progress", (HttpContext ctx, string caseId) =>
            {
                Site.Note(ctx, "unknown case");
                if (caseId == null || !cases.TryGetValue(caseId, out var c))
                    return Results.Json(new { code = 2, msg = "unknown case", data = new { succ = 0, errorMsg = "任务不存在" } });
                Site.Note(ctx, "failed: " + c.Error);
                if (c.Error != null)
                    return Results.Json(new { code = 0, msg = "ok", data = new { succ = 0, errorMsg = c.Error } });
                int percent = Math.Min(100, 25 * ++c.Polls);
                Site.Note(ctx, $"case {caseId} {percent}%");
                string dir = "psd/" + caseId + "/";
                return percent < 100
                    ? Results.Json(new { code = 0, msg = "ok", data = new { succ = 1, errorMsg = "", finished = 0, percent } })
                    : Results.Json(new
                    {
                        code = 0, msg = "ok",
                        data = new
                        {
                            succ = 1, errorMsg = "", finished = 1, percent, inputPsdUrl = Site.FileUrl(dir + "input.psd"),
                            fbxUrl = Site.FileUrl(dir + "model.fbx"), faceUrl = Site.FileUrl(dir + "face.png"), bodyUrl = Site.FileUrl(dir + "body.png")
                        }
                    });
            });
        }

        // Writes input.psd, face.png, body.png and model.fbx for the case; returns the problem found, or null.
        static string Make(string caseId, byte[] psd, out string info)
        {
            string dir = Path.Combine(Site.DataDir, "psd", caseId);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "input.psd"), psd);
            try
            {
                var r = new Reader(psd);
                var layers = new List<Layer>();
                byte[] rgba = Read(r, out int w, out int h, layers);
                info = $"{w}x{h} layers [{string.Join(", ", layers.Select(l => l.Name))}]";
                if (layers.Count == 0) return "PSD中没有图层,请按模板分层后再上传";
                byte[] png = Site.Png(rgba, w, h);
                File.WriteAllBytes(Path.Combine(dir, "face.png"), png);
                File.WriteAllBytes(Path.Combine(dir, "body.png"), png);
                File.WriteAllText(Path.Combine(dir, "model.fbx"), Fbx(layers, w, h));
                return null;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                info = "unreadable: " + e.Message;
                return "PSD文件无法解析: " + e.Message;
            }
        }

        class Reader(byte[] b)
        {
            public int Pos;
            public byte[] B = b;
            public int U8() => B[Pos++];
            public int U16() => (U8() << 8) | U8();
            public int I32() => (U16() << 16) | U16();
            public string Str(int n) { Pos += n; return Encoding.ASCII.GetString(B, Pos - n, n); }
            public void Skip(int n) => Pos += n;
        }

        // The PSD's layer records (bottom first) and its merged image as RGBA.
        static byte[] Read(Reader r, out int w, out int h, List<Layer> layers)
        {
            r.Skip(4);
            if (r.U16() != 1) throw new FormatException("only version 1 PSD files are read");
            r.Skip(6);
            int channels = r.U16();
            h = r.I32();
            w = r.I32();
            int depth = r.U16(), mode = r.U16();
            if (w <= 0 || h <= 0 || w > 30000 || h > 30000) throw new FormatException("bad size");
            r.Skip(r.I32());
            r.Skip(r.I32());
            int lmLen = r.I32(), lmEnd = r.Pos + lmLen;
            if (lmLen > 0 && r.I32() > 0)
            {
                int count = Math.Abs((short)r.U16());
                for (int i = 0; i < count; i++)
                {
                    int top = r.I32(), left = r.I32(), bottom = r.I32(), right = r.I32();
                    r.Skip(r.U16() * 6 + 12);
                    int extraLen = r.I32(), extraEnd = r.Pos + extraLen;
                    r.Skip(r.I32());
                    r.Skip(r.I32());
                    int nameLen = r.U8();
                    string name = Encoding.Latin1.GetString(r.B, r.Pos, nameLen);
                    r.Skip(nameLen + (4 - (nameLen + 1) % 4) % 4);
                    int section = 0;
                    while (r.Pos + 12 <= extraEnd)
                    {
                        r.Skip(4);
                        string key = r.Str(4);
                        int len = r.I32(), end = r.Pos + len;
                        if (key == "luni") name = Encoding.BigEndianUnicode.GetString(r.B, r.Pos + 4, r.I32() * 2).TrimEnd('\0');
                        else if (key == "lsct") section = r.I32();
                        r.Pos = end;
                    }
                    r.Pos = extraEnd;
                    if (section != 3) layers.Add(new Layer(name, top, left, bottom, right));
                }
            }
            r.Pos = lmEnd;
            return Merged(r, channels, depth, mode, w, h);
        }

        static byte[] Merged(Reader r, int channels, int depth, int mode, int w, int h)
        {
            var rgba = new byte[w * h * 4];
            int compression = r.U16(), bpc = depth / 8;
            if ((depth != 8 && depth != 16) || compression > 1) return rgba;
            var planes = new byte[Math.Min(channels, 4)][];
            int rowLen = w * bpc, countsAt = r.Pos;
            if (compression == 1) r.Skip(channels * h * 2);
            var row = new byte[rowLen];
            for (int c = 0; c < planes.Length; c++)
            {
                planes[c] = new byte[w * h];
                for (int y = 0; y < h; y++)
                {
                    if (compression == 0) Array.Copy(r.B, r.Pos, row, 0, rowLen);
                    else Unpack(r.B, r.Pos, row);
                    r.Skip(compression == 0 ? rowLen : (r.B[countsAt] << 8) | r.B[countsAt + 1]);
                    countsAt += 2;
                    for (int x = 0; x < w; x++) planes[c][y * w + x] = row[x * bpc];
                }
            }
            bool rgb = mode == 3 && planes.Length >= 3;
            int alpha = rgb ? 3 : 1;
            for (int i = 0; i < w * h; i++)
            {
                rgba[i * 4] = planes[0][i];
                rgba[i * 4 + 1] = planes[rgb ? 1 : 0][i];
                rgba[i * 4 + 2] = planes[rgb ? 2 : 0][i];
                rgba[i * 4 + 3] = planes.Length > alpha ? planes[alpha][i] : (byte)255;
            }
            return rgba;
        }

        // PackBits, as PSD's RLE rows are stored.
        static void Unpack(byte[] src, int at, byte[] row)
        {
            for (int o = 0; o < row.Length;)
            {
                int n = (sbyte)src[at++];
                if (n >= 0) { Array.Copy(src, at, row, o, n + 1); at += n + 1; o += n + 1; }
                else if (n != -128) { Array.Fill(row, src[at++], o, 1 - n); o += 1 - n; }
            }
        }

        // ASCII FBX 6.1: one Model (a quad mesh over the layer's rectangle, 100 px = 1 unit) per layer.
        static string Fbx(List<Layer> layers, int w, int h)
        {
            var ci = CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            sb.Append("; FBX 6.1.0 project file\nFBXHeaderExtension:  {\n\tFBXHeaderVersion: 1003\n\tFBXVersion: 6100\n\tCreator: \"studio stand-in PSD service\"\n}\n");
            sb.Append($"Definitions:  {{\n\tVersion: 100\n\tCount: {layers.Count}\n\tObjectType: \"Model\" {{\n\t\tCount: {layers.Count}\n\t}}\n}}\nObjects:  {{\n");
            for (int i = 0; i < layers.Count; i++)
            {
                var l = layers[i];
                float x0 = (l.Left - w / 2f) / 100, x1 = (l.Right - w / 2f) / 100, y0 = (h / 2f - l.Bottom) / 100, y1 = (h / 2f - l.Top) / 100, z = -i * 0.001f;
                float u0 = (float)l.Left / w, u1 = (float)l.Right / w, v0 = 1 - (float)l.Bottom / h, v1 = 1 - (float)l.Top / h;
                sb.Append($"\tModel: \"Model::{l.Name.Replace('"', '\'')}\", \"Mesh\" {{\n\t\tVersion: 232\n");
                sb.Append(string.Format(ci, "\t\tVertices: {0},{2},{4},{1},{2},{4},{1},{3},{4},{0},{3},{4}\n", x0, x1, y0, y1, z));
                sb.Append("\t\tPolygonVertexIndex: 0,1,2,-4\n\t\tLayerElementUV: 0 {\n\t\t\tMappingInformationType: \"ByPolygonVertex\"\n\t\t\tReferenceInformationType: \"Direct\"\n");
                sb.Append(string.Format(ci, "\t\t\tUV: {0},{2},{1},{2},{1},{3},{0},{3}\n\t\t}}\n\t}}\n", u0, u1, v0, v1));
            }
            sb.Append("}\nConnections:  {\n");
            foreach (var l in layers) sb.Append($"\tConnect: \"OO\", \"Model::{l.Name.Replace('"', '\'')}\", \"Model::Scene\"\n");
            return sb.Append("}\n").ToString();
        }
    }
}
