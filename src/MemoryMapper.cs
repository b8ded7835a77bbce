using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

/// <summary>
/// Shared memory of the View and Menu programs: one file, DataPath + "/shared_memory", mapped by both.
/// Layout (little-endian ints): header {magic, version} at 0; string area at 16 {seq, length, UTF-8
/// bytes}; slot 0 after it {seq, width, height, length, RGB24 bytes}, sized for 1920x1080.
/// Each area has one sequence number: odd while a writer is inside, so a reader retries until it
/// sees the same even number before and after copying.
/// </summary>
public static unsafe class MemoryMapper
{
    const int Magic = 0x4D4D4443, Version = 1;
    const int StringArea = 16, StringCapacity = 1 << 20;
    const int Slot0 = StringArea + 8 + StringCapacity, Slot0Capacity = 1920 * 1080 * 3;
    const long Size = Slot0 + 16 + Slot0Capacity;

    static readonly object gate = new object();
    static string openPath;
    static MemoryMappedFile file;
    static MemoryMappedViewAccessor view;
    static byte* basePtr;

    public static void WriteString(string value)
    {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value ?? "");
        if (bytes.Length > StringCapacity)
            throw new ArgumentException("MemoryMapper: string longer than " + StringCapacity + " bytes");
        byte* p = Map() + StringArea;
        int seq = BeginWrite(p);
        ((int*)p)[1] = bytes.Length;
        bytes.CopyTo(new Span<byte>(p + 8, bytes.Length));
        Volatile.Write(ref *(int*)p, seq + 2);
    }

    public static string ReadString()
    {
        byte* p = Map() + StringArea;
        byte[] bytes = null;
        ReadConsistent(p, () => bytes = Copy(p + 8, ((int*)p)[1], StringCapacity));
        return System.Text.Encoding.UTF8.GetString(bytes);
    }

    public static void StringClear()
    {
        WriteString("");
    }

    /// <summary>Wipes the string and slot 0.</summary>
    public static void Clear()
    {
        WriteString("");
        Write(0, new FaceImage());
    }

    public static void Write<T>(int slot, T value)
    {
        if (slot != 0 || !(value is FaceImage image))
            throw new ArgumentException("MemoryMapper: slot 0 holds a FaceImage, nothing else");
        byte[] bytes = image.bytes ?? new byte[0];
        if (bytes.Length > Slot0Capacity)
            throw new ArgumentException("MemoryMapper: frame larger than 1920x1080 RGB24");
        byte* p = Map() + Slot0;
        int seq = BeginWrite(p);
        ((int*)p)[1] = image.width;
        ((int*)p)[2] = image.height;
        ((int*)p)[3] = bytes.Length;
        bytes.CopyTo(new Span<byte>(p + 16, bytes.Length));
        Volatile.Write(ref *(int*)p, seq + 2);
    }

    public static T Read<T>(int slot)
    {
        if (slot != 0 || typeof(T) != typeof(FaceImage))
            throw new ArgumentException("MemoryMapper: slot 0 holds a FaceImage, nothing else");
        byte* p = Map() + Slot0;
        var image = new FaceImage();
        ReadConsistent(p, () =>
        {
            image.width = ((int*)p)[1];
            image.height = ((int*)p)[2];
            image.bytes = Copy(p + 16, ((int*)p)[3], Slot0Capacity);
        });
        return (T)(object)image;
    }

    static byte[] Copy(byte* src, int length, int capacity)
    {
        return new Span<byte>(src, Math.Clamp(length, 0, capacity)).ToArray();
    }

    // Takes the area by turning its even sequence odd; a writer that died inside is overridden after a while.
    static int BeginWrite(byte* p)
    {
        ref int seq = ref *(int*)p;
        var spin = new SpinWait();
        for (int i = 0; ; i++)
        {
            int s = Volatile.Read(ref seq);
            if ((s & 1) == 1 && i < 2000)
            {
                spin.SpinOnce();
                continue;
            }
            if (Interlocked.CompareExchange(ref seq, (s & ~1) + 1, s) == s)
                return s & ~1;
        }
    }

    static void ReadConsistent(byte* p, Action copy)
    {
        var spin = new SpinWait();
        for (int i = 0; i < 2000; i++)
        {
            int before = Volatile.Read(ref *(int*)p);
            if ((before & 1) == 0)
            {
                copy();
                Interlocked.MemoryBarrier();
                if (Volatile.Read(ref *(int*)p) == before)
                    return;
            }
            spin.SpinOnce();
        }
        copy();
    }

    // Maps the file of the current data folder; a changed DataPath maps the new one.
    static byte* Map()
    {
        string path = FilePath.DataPath + "/shared_memory";
        lock (gate)
        {
            if (path == openPath)
                return basePtr;
            if (view != null)
            {
                view.SafeMemoryMappedViewHandle.ReleasePointer();
                view.Dispose();
                file.Dispose();
            }
            Directory.CreateDirectory(FilePath.DataPath);
            var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            if (stream.Length < Size)
                stream.SetLength(Size);
            file = MemoryMappedFile.CreateFromFile(stream, null, Size, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, false);
            view = file.CreateViewAccessor(0, Size);
            byte* p = null;
            view.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            basePtr = p + view.PointerOffset;
            if (((int*)basePtr)[0] != Magic || ((int*)basePtr)[1] != Version)
            {
                new Span<byte>(basePtr, (int)Size).Clear();
                ((int*)basePtr)[0] = Magic;
                ((int*)basePtr)[1] = Version;
            }
            openPath = path;
            return basePtr;
        }
    }
}
