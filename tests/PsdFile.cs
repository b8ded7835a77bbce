using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>A small version-1 PSD (RGB, 8 bits) as a drawing program saves it: the layer records, a group as its
/// end marker, its layers and its folder record, each layer with one channel of its rectangle's pixels, and a plain
/// merged image.</summary>
public static class PsdFile
{
    /// <summary>A layer over the rectangle (in pixels), or a group holding the layers given.</summary>
    public record Layer(string Name, int Top, int Left, int Bottom, int Right, params Layer[] Layers);

    /// <summary>Writes the layers, top first as the layers panel lists them, on a 64x64 canvas; returns the path.</summary>
    public static string Write(params Layer[] layers)
    {
        var records = new MemoryStream();
        var pixels = new MemoryStream();
        int count = 0;
        // A big-endian number of 2 or 4 bytes.
        void Number(Stream stream, int value, int size)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            stream.Write(bytes, 4 - size, size);
        }
        void Record(string name, int top, int left, int bottom, int right, int section)
        {
            byte[] title = Encoding.ASCII.GetBytes(name), padded = new byte[(title.Length + 4) / 4 * 4];
            padded[0] = (byte)title.Length;
            title.CopyTo(padded, 1);
            int size = (bottom - top) * (right - left);
            foreach (int edge in new[] { top, left, bottom, right }) Number(records, edge, 4);
            Number(records, 1, 2);
            Number(records, 0, 2);
            Number(records, 2 + size, 4);
            records.Write(Encoding.ASCII.GetBytes("8BIMnorm"));
            records.Write(new byte[] { 255, 0, 0, 0 });
            Number(records, 8 + padded.Length + (section > 0 ? 16 : 0), 4);
            Number(records, 0, 4);
            Number(records, 0, 4);
            records.Write(padded);
            if (section > 0)
            {
                records.Write(Encoding.ASCII.GetBytes("8BIMlsct"));
                Number(records, 4, 4);
                Number(records, section, 4);
            }
            Number(pixels, 0, 2);
            pixels.Write(Enumerable.Repeat((byte)255, size).ToArray());
            count++;
        }
        // Records go bottom first: a group's end marker, its layers, then its folder.
        void Add(Layer layer)
        {
            if (layer.Layers.Length == 0) { Record(layer.Name, layer.Top, layer.Left, layer.Bottom, layer.Right, 0); return; }
            Record("</Layer group>", 0, 0, 0, 0, 3);
            foreach (Layer inner in layer.Layers.Reverse()) Add(inner);
            Record(layer.Name, layer.Top, layer.Left, layer.Bottom, layer.Right, 1);
        }
        foreach (Layer layer in layers.Reverse()) Add(layer);
        int info = 2 + (int)records.Length + (int)pixels.Length;
        var psd = new MemoryStream();
        psd.Write(Encoding.ASCII.GetBytes("8BPS"));
        Number(psd, 1, 2);
        psd.Write(new byte[6]);
        // 3 channels, 64x64, 8 bits, RGB; no colour data or resources; the layer section's, the layer info's lengths.
        foreach (var (value, size) in new[] { (3, 2), (64, 4), (64, 4), (8, 2), (3, 2), (0, 4), (0, 4), (8 + info + info % 2, 4), (info + info % 2, 4), (count, 2) })
            Number(psd, value, size);
        records.WriteTo(psd);
        pixels.WriteTo(psd);
        psd.Write(new byte[info % 2 + 6]); // padding, no global mask, a raw merged image
        psd.Write(Enumerable.Repeat((byte)200, 3 * 64 * 64).ToArray());
        string path = Path.Combine(Directory.CreateTempSubdirectory("psd").FullName, "role.psd");
        File.WriteAllBytes(path, psd.ToArray());
        return path;
    }
}
