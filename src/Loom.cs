// Hands callbacks from worker threads to the main thread, where they run at the start of the next frame.
using System;
using UnityEngine;

public static class Loom
{
    public static void QueueOnMainThread(Action<object> action, object arg) => Engine.RunOnMainThread(() => action(arg));
}
