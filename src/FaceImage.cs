/// <summary>A camera frame in shared memory slot 0: raw RGB24 bytes, width * height * 3 long.</summary>
public struct FaceImage
{
    public int width;
    public int height;
    public byte[] bytes;
}
