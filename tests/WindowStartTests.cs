/*
 * Checks WindowStart, which makes the game window a full-screen overlay on the desktop and
 * controls its background, click-through, cursor, confirm prompt and quit. Its desktop window
 * calls are written as lines to standard error, so the tests run code under Stage.StandardError
 * and look for those lines. Most tests first call Start, which boots, loads an empty scene and
 * runs three frames for the overlay to come up.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class WindowStartTests
{
    /// <summary>
    /// The Win32 call that moves the cursor, in screen pixels with y growing downward.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool SetCursorPos(int x, int y);

    // Boots, loads an empty scene and runs the frames that the overlay takes to come up.
    private static void Start()
    {
        Stage.Load(_ => { });
        Stage.Frames(3);
    }

    [Fact]
    public void TheGameWindowBecomesTheOverlay()
    {
        string error = Stage.StandardError("", Start);

        Assert.True(WindowStart.IsOverlayActive);
        // The overlay takes a full-screen window at 1920 by 1080.
        Assert.Equal((FullScreenMode.FullScreenWindow, 1920, 1080), (Screen.fullScreenMode, Screen.width, Screen.height));
        Assert.Contains("running on Null; window transparency needs Direct3D 11", error);
        Assert.Contains("window 1 style 0x90000000", error);
        Assert.Contains("window 1 exstyle 0x000c00a0", error);
        Assert.Contains("window 1 alpha 255", error);
        Assert.Contains("window 1 margins -1 -1 -1 -1", error);
        Assert.Contains("window 1 topmost", error);
    }

    [Fact]
    public void OneStartIsKeptAcrossScenesAndClearsTheirCameras()
    {
        GameObject placed = null;
        Stage.Load(_ => (placed = new GameObject("Placed")).AddComponent<WindowStart>());
        Stage.Frames(3);
        Assert.True(placed != null);
        // After three frames the placed object remains but has lost its WindowStart.
        Assert.Null(placed.GetComponent<WindowStart>());

        Camera next = null;
        Player.LoadScene("Next", () => next = new GameObject("Main").AddComponent<Camera>());
        Stage.Frames(1);

        // Exactly one ScreenClearCamera exists after the second scene loads.
        Assert.Single(Camera.allCameras, camera => camera.name == "ScreenClearCamera");
        // The new scene's camera is set up as well, with a solid-colour clear and HDR off.
        Assert.Equal(CameraClearFlags.SolidColor, next.clearFlags);
        Assert.False(next.allowHDR);
    }

    [Fact]
    public void TheBackgroundClearsScreenCamerasAndSetsPerPixelAlpha()
    {
        Camera main = null;
        SceneWindow window = null;
        Stage.Load(root =>
        {
            main = new GameObject("Main").AddComponent<Camera>();
            window = Stage.Window(root, "A", new Rect(0f, 0f, 100f, 100f));
        });
        Stage.Frames(3);
        var blue = new Color(0f, 0f, 1f, 1f);

        // An opaque background reaches the cameras that draw to the screen and logs margins of 0.
        string opaque = Stage.StandardError("", () => WindowStart.ScreenBackground = blue);
        Assert.Equal(blue, main.backgroundColor);
        // A camera that draws into a texture keeps its own clear.
        Assert.NotEqual(blue, window.GetComponentInChildren<Camera>().backgroundColor);
        string seeThrough = Stage.StandardError("", () => WindowStart.ScreenBackground = new Color(0f, 0f, 1f, 0.5f));
        // Clearing sets the screen cameras back to transparent black.
        WindowStart.ClearScreenBackground();

        Assert.Contains("margins 0 0 0 0", opaque);
        Assert.Contains("margins -1 -1 -1 -1", seeThrough);
        Assert.Equal(new Color(0f, 0f, 0f, 0f), main.backgroundColor);
    }

    [Fact]
    public void ClickThroughFlipsOnlyTheTransparentBit()
    {
        Start();
        string error = Stage.StandardError("", () =>
        {
            WindowStart.SetClickThrough(false);
            WindowStart.SetClickThrough(false);
            WindowStart.SetClickThrough(true);
        });

        // The second false call changes nothing and logs no line. The two logged values differ
        // only by 0x20.
        Assert.Equal(new[] { "exstyle 0x000c0080", "exstyle 0x000c00a0" }, Regex.Matches(error, "exstyle 0x\\w+").Select(m => m.Value));
    }

    [Fact]
    public void TheCursorIsInTheWindowWithYUp()
    {
        Start();
        SetCursorPos(10, 0);

        Assert.True(WindowStart.TryGetCursorPosition(out Vector2 position));
        // Y is flipped for the 1080-high window, so row 0 from the top becomes 1080 - 1 - 0 =
        // 1079.
        Assert.Equal(new Vector2(10f, 1079f), position);
    }

    [Fact]
    public void WithNoGameWindowTheDesktopIsLeftAlone()
    {
        string error = Stage.StandardError("", () =>
        {
            // Batch mode leaves no game window to find, so the desktop calls are skipped.
            Player.Boot(batchMode: true);
            Player.LoadScene("Test", () => { });
            Stage.Frames(3);
            WindowStart.SetClickThrough(false);
            WindowStart.ScreenBackground = new Color(0f, 0f, 0f, 1f);
            WindowStart.ClearScreenBackground();
        });
        // Without a game window, the cursor comes unchanged from the input system's mouse, and the
        // call returns false when there is no mouse.
        bool withoutMouse = WindowStart.TryGetCursorPosition(out _);
        Mouse.current = new Mouse();
        Mouse.current.position.value = new Vector2(3f, 4f);
        bool withMouse = WindowStart.TryGetCursorPosition(out Vector2 position);
        // Mouse.current is reset so later tests see no mouse.
        Mouse.current = null;

        Assert.Contains("could not find the Unity window", error);
        Assert.False(WindowStart.IsOverlayActive);
        Assert.DoesNotContain("exstyle", error);
        Assert.DoesNotContain("margins", error);
        Assert.False(withoutMouse);
        Assert.True(withMouse);
        Assert.Equal(new Vector2(3f, 4f), position);
    }

    [Fact]
    public void ConfirmIsYesOnlyForYesAndNoByDefault()
    {
        Start();
        bool yes = false;
        bool byDefault = true;
        // Only a typed yes gives true; an empty line takes the default No.
        string error = Stage.StandardError("yes\n", () => yes = WindowStart.Confirm("Close", "Close it?"));
        Stage.StandardError("\n", () => byDefault = WindowStart.Confirm("Close", "Close it?"));

        Assert.Contains("Close: Close it? [yes/No]", error);
        Assert.True(yes);
        Assert.False(byDefault);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        Start();
        WindowStart.Quit();

        // Frame returns false once Quit has run, which ends the loop.
        Assert.False(Player.Frame());
    }
}
