// Stand-in for the native face and body tracking library behind AIHandler: every frame holds one neutral face.
using System;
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

    // Tracks one RGB24 frame; joints (BodyJoints long) gets the body's local rotations when given.
    public static Face[] Track(byte[] rgb, int width, int height, Quaternion[] joints)
    {
        if (width <= 0 || height <= 0 || rgb == null || rgb.Length < width * height * 3)
            throw new ArgumentException("FaceTracker: frame is not RGB24 of " + width + "x" + height);
        if (joints != null)
            Array.Fill(joints, Quaternion.identity);
        return new[] { new Face { complete = true } };
    }
}
