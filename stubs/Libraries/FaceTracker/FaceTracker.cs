// Stand-in for the native face and body tracking library behind AIHandler: every frame holds the face that the
// setting STUDIO_FACE gives, or one neutral whole face.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class FaceTracker
{
    public const int MaxFaces = 2, BodyJoints = 20;

    // The library's blend-shape channels, in its own order.
    public static readonly string[] BlendShapes =
    {
        "eyeBlinkLeft", "eyeLookDownLeft", "eyeLookInLeft", "eyeLookOutLeft", "eyeLookUpLeft", "eyeSquintLeft", "eyeWideLeft",
        "eyeBlinkRight", "eyeLookDownRight", "eyeLookInRight", "eyeLookOutRight", "eyeLookUpRight", "eyeSquintRight", "eyeWideRight",
        "jawForward", "jawLeft", "jawRight", "jawOpen",
        "mouthClose", "mouthFunnel", "mouthPucker", "mouthLeft", "mouthRight", "mouthSmileLeft", "mouthSmileRight",
        "mouthFrownLeft", "mouthFrownRight", "mouthDimpleLeft", "mouthDimpleRight", "mouthStretchLeft", "mouthStretchRight",
        "mouthRollLower", "mouthRollUpper", "mouthShrugLower", "mouthShrugUpper", "mouthPressLeft", "mouthPressRight",
        "mouthLowerDownLeft", "mouthLowerDownRight", "mouthUpperUpLeft", "mouthUpperUpRight",
        "browDownLeft", "browDownRight", "browInnerUp", "browOuterUpLeft", "browOuterUpRight",
        "cheekPuff", "cheekSquintLeft", "cheekSquintRight", "noseSneerLeft", "noseSneerRight", "tongueOut",
    };

    public class Face
    {
        public float[] blendShapes = new float[BlendShapes.Length];
        public float yaw, pitch, roll;
        public bool complete;
    }

    // STUDIO_FACE names a file of "name value" lines: blend-shape weights by their names (0 to 1), yaw, pitch and
    // roll (radians), and "face whole", "face part" (not whole in the frame) or "face none" (no face). It is read
    // again when it changes; a line it does not know is left out.
    static readonly string file = Environment.GetEnvironmentVariable("STUDIO_FACE");
    static DateTime read;
    static Face[] given = { new Face { complete = true } };

    static Face[] Given()
    {
        if (string.IsNullOrEmpty(file) || !File.Exists(file) || File.GetLastWriteTimeUtc(file) == read)
            return given;
        read = File.GetLastWriteTimeUtc(file);
        var face = new Face { complete = true };
        bool none = false;
        foreach (string line in File.ReadAllLines(file))
        {
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length != 2) continue;
            if (w[0] == "face") (face.complete, none) = (w[1] == "whole", w[1] == "none");
            else if (!float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) continue;
            else if (w[0] == "yaw") face.yaw = v;
            else if (w[0] == "pitch") face.pitch = v;
            else if (w[0] == "roll") face.roll = v;
            else if (Array.IndexOf(BlendShapes, w[0]) is int i && i >= 0) face.blendShapes[i] = v;
        }
        return given = none ? new Face[0] : new[] { face };
    }

    // Tracks one RGB24 frame; joints (BodyJoints long) gets the body's local rotations when given.
    public static Face[] Track(byte[] rgb, int width, int height, Quaternion[] joints)
    {
        if (width <= 0 || height <= 0 || rgb == null || rgb.Length < width * height * 3)
            throw new ArgumentException("FaceTracker: frame is not RGB24 of " + width + "x" + height);
        if (joints != null)
            Array.Fill(joints, Quaternion.identity);
        return Given();
    }
}
