using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds scenes as a scene file would hold them, and runs the player through them.
/// </summary>
internal static class Stage
{
    [DllImport("libc")]
    private static extern int dup(int fd);

    [DllImport("libc")]
    private static extern int dup2(int fd, int to);

    [DllImport("libc")]
    private static extern int close(int fd);

    /// <summary>
    /// Boots the player and loads a scene whose root covers the whole screen, filled by build.
    /// </summary>
    public static void Load(Action<RectTransform> build)
    {
        Player.Boot();
        Player.LoadScene("Test", () => build((RectTransform)new GameObject("Canvas", typeof(RectTransform)).transform));
    }

    /// <summary>
    /// A window over rect: a RawImage, its own child camera and a SceneWindow, then a WindowOverlap
    /// where asked for.
    /// </summary>
    public static SceneWindow Window(RectTransform root, string name, Rect rect, bool overlap = false)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(root, false);
        Place(go.transform, rect);
        go.AddComponent<RawImage>();
        new GameObject("Camera").AddComponent<Camera>().transform.SetParent(go.transform, false);
        var window = go.AddComponent<SceneWindow>();
        if (overlap)
        {
            go.AddComponent<WindowOverlap>();
        }
        return window;
    }

    public static void Place(Transform view, Rect rect)
    {
        var rectTransform = (RectTransform)view;
        rectTransform.anchorMin = rectTransform.anchorMax = Vector2.zero;
        rectTransform.offsetMin = rect.min;
        rectTransform.offsetMax = rect.max;
    }

    /// <summary>
    /// Sets a serialized field, as a scene file does.
    /// </summary>
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Player.Frame();
        }
    }

    /// <summary>
    /// Runs action with standard input read from input, and returns what it wrote to standard error,
    /// the desktop stand-in's lines and the engine's warnings both.
    /// </summary>
    public static string StandardError(string input, Action action)
    {
        string inPath = Path.GetTempFileName(), errorPath = Path.GetTempFileName();
        File.WriteAllText(inPath, input);
        TextWriter error = Console.Error;
        var warnings = new StringWriter();
        using (FileStream read = File.OpenRead(inPath), write = File.OpenWrite(errorPath))
        {
            int savedIn = dup(0), savedError = dup(2);
            dup2((int)read.SafeFileHandle.DangerousGetHandle(), 0);
            dup2((int)write.SafeFileHandle.DangerousGetHandle(), 2);
            Console.SetError(warnings);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
                dup2(savedIn, 0);
                dup2(savedError, 2);
                close(savedIn);
                close(savedError);
            }
        }
        string written = File.ReadAllText(errorPath);
        File.Delete(inPath);
        File.Delete(errorPath);
        return written + warnings;
    }
}
