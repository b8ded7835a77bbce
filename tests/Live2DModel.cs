using System.IO;
using System.Linq;
using Newtonsoft.Json;

/// <summary>A small Live2D model as an import picks it: NAME.model3.json, NAME.moc3 and motions/*.motion3.json.</summary>
public static class Live2DModel
{
    /// <summary>Writes the model into the folder, with the parameters and one motion for each name given; returns
    /// the path of its model3.json.</summary>
    public static string Write(string folder, string name, string[] parameters, params string[] motions)
    {
        Directory.CreateDirectory(Path.Combine(folder, "motions"));
        File.WriteAllText(Path.Combine(folder, name + ".moc3"), "MOC3\0\0\0\0");
        foreach (string motion in motions)
            File.WriteAllText(Path.Combine(folder, "motions", motion + ".motion3.json"),
                "{\"Version\":3,\"Meta\":{\"Duration\":1,\"Fps\":30,\"Loop\":true},\"Curves\":[]}");
        string path = Path.Combine(folder, name + ".model3.json");
        File.WriteAllText(path, JsonConvert.SerializeObject(new
        {
            Version = 3,
            FileReferences = new
            {
                Moc = name + ".moc3",
                Motions = new { Idle = motions.Select(m => new { File = "motions/" + m + ".motion3.json" }) },
            },
            Parameters = parameters.Select(p => new { Id = p }),
        }));
        return path;
    }
}
