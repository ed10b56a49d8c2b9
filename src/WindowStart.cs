using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Makes the game window a click-through, always-on-top overlay. Where the
/// background is left transparent the desktop shows through, and clicks on it
/// reach the windows behind.
///
/// It makes its own object before the first scene loads, keeps it across scenes,
/// and makes every scene camera clear to the same background.
/// </summary>
public class WindowStart : MonoBehaviour
{
    private static readonly Color Transparent = new(0f, 0f, 0f, 0f);

    [SerializeField] private bool alwaysOnTop = true;

    // How long to wait for the window to take up the whole screen, in seconds.
    [SerializeField] private float fullscreenTimeout = 2f;

    private static Color screenBackground = Transparent;

    public static Color ScreenBackground
    {
        get => screenBackground;
        set
        {
            screenBackground = value;
            ClearSceneCameras();
            ApplyWindowOpacity();
        }
    }

    public static void ClearScreenBackground() => ScreenBackground = Transparent;

    /// <summary>True once the window is running in the overlay.</summary>
    public static bool IsOverlayActive { get; private set; }

    private static WindowStart instance;

    /// <summary>
    /// Lets the mouse through to whatever is behind, or takes it back. The window is
    /// always click-through, so the part a window draws has to switch this off itself
    /// while the mouse is over it.
    /// </summary>
    public static void SetClickThrough(bool clickThrough)
    {
        if (!IsOverlayActive)
        {
            return;
        }

        WindowsWindow.SetClickThrough(clickThrough);
    }

    /// <summary>
    /// The mouse, in the same space and with the same y as <c>Mouse.position</c>, so code that
    /// does not know whether it is in the overlay can still read it. In the overlay it is read
    /// from Windows, since a click-through window does not get the mouse itself.
    /// </summary>
    public static bool TryGetCursorPosition(out Vector2 position)
    {
        if (IsOverlayActive)
        {
            return WindowsWindow.TryGetCursorPosition(out position);
        }

        Mouse mouse = Mouse.current;
        position = mouse != null ? mouse.position.ReadValue() : Vector2.zero;
        return mouse != null;
    }

    /// <summary>
    /// A Yes or No box on top of everything, with No picked by default. Blocks until it
    /// is answered. True when Yes was chosen.
    /// </summary>
    public static bool Confirm(string title, string message) =>
        WindowsWindow.Confirm(title, message);

    /// <summary>
    /// Closes the whole program.
    /// </summary>
    public static void Quit()
    {
        Application.Quit();
    }

    // Make sure there is always exactly one of these, even if the scene
    // does not contain one in its hierarchy.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        if (instance == null)
        {
            new GameObject(nameof(WindowStart)).AddComponent<WindowStart>();
        }
    }

    private void Awake()
    {
        // Bootstrap makes one before the first scene loads, so a copy that is placed in a scene
        // finds one already there and removes only itself, leaving its GameObject alone.
        if (instance != null && instance != this)
        {
            Destroy(this);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        // Only the instance that subscribed unsubscribes, so destroying a duplicate leaves the
        // live instance's handler in place.
        if (instance == this)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    /// <summary>
    /// Cameras in a newly loaded scene bring their own clear settings and would otherwise cover the
    /// background with their own color.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode) => ClearSceneCameras();

    private System.Collections.IEnumerator Start()
    {
        // Keep showing what is behind us when another window has the focus.
        Application.runInBackground = true;
        ConfigureCamera();

        var mode = FullScreenMode.FullScreenWindow;
        var resolution = Screen.currentResolution;

        Screen.SetResolution(resolution.width, resolution.height, mode);

        float elapsed = 0f;
        // Waits until the mode and size really match, but never longer than the timeout, so a
        // switch that is refused or only partly applied cannot hold back the restyling for good.
        while (elapsed < fullscreenTimeout
            && (Screen.fullScreenMode != mode
                || Screen.width != resolution.width
                || Screen.height != resolution.height))
        {
            // Unscaled, so a paused or slowed time scale does not stretch the wait.
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        // One more frame after the switch before the window is restyled.
        yield return null;

        if (SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Direct3D11)
        {
            // Say so rather than have the window silently turn solid.
            Debug.LogWarning($"{nameof(WindowStart)}: running on {SystemInfo.graphicsDeviceType}; window transparency needs Direct3D 11 with the DXGI flip model swapchain disabled.");
        }

        // Stays false when the Unity window is not found, and in that case SetClickThrough,
        // ApplyWindowOpacity and the cursor lookup all leave Windows alone.
        IsOverlayActive = WindowsWindow.MakeTransparentClickThrough(alwaysOnTop);
        ApplyWindowOpacity();
    }

    // Per-pixel transparency is only wanted while the background is not fully opaque.
    private static void ApplyWindowOpacity()
    {
        if (!IsOverlayActive)
        {
            return;
        }

        // An alpha of exactly 1 turns per-pixel compositing off, and anything below it turns it
        // back on.
        WindowsWindow.SetPerPixelAlpha(screenBackground.a < 1f);
    }

    private void ConfigureCamera()
    {
        // This object's own camera renders nothing but still draws a background, so it is the thing
        // that clears the screen to the background.
        Camera cam = new GameObject("ScreenClearCamera").AddComponent<Camera>();
        cam.transform.SetParent(transform, false);
        // Culling mask 0 draws no objects, and a depth of -100 makes it render before the scene
        // cameras so that they draw on top of its clear.
        cam.cullingMask = 0;
        cam.depth = -100;
        ClearToBackground(cam);
        ClearSceneCameras();
    }

    // Cameras that draw to the screen clear to the screen background instead of their own.
    private static void ClearSceneCameras()
    {
        foreach (Camera cam in Camera.allCameras)
        {
            // Cameras that render into a texture keep their own clear, since their picture is not
            // the screen.
            if (cam.targetTexture == null)
            {
                ClearToBackground(cam);
            }
        }
    }

    private static void ClearToBackground(Camera cam)
    {
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = screenBackground;
        // Switched off so the alpha of the background reaches the swapchain as set.
        cam.allowHDR = false;
    }

    private static class WindowsWindow
    {
        private static readonly IntPtr HWND_TOPMOST = new(-1);
        private static readonly IntPtr HWND_NOTOPMOST = new(-2);

        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;

        private const uint WS_POPUP = 0x80000000u;
        private const uint WS_VISIBLE = 0x10000000u;

        private const uint WS_EX_LAYERED = 0x00080000u;
        private const uint WS_EX_TRANSPARENT = 0x00000020u;
        private const uint WS_EX_TOOLWINDOW = 0x00000080u; // keep it out of alt-tab

        private const uint LWA_ALPHA = 0x2u;

        private const uint SWP_NOSIZE = 0x1u;
        private const uint SWP_NOMOVE = 0x2u;
        private const uint SWP_FRAMECHANGED = 0x20u;
        private const uint SWP_SHOWWINDOW = 0x40u;

        private const uint MB_YESNO = 0x4u;
        private const uint MB_ICONQUESTION = 0x20u;
        private const uint MB_DEFBUTTON2 = 0x100u; // No, the second button
        private const uint MB_SETFOREGROUND = 0x10000u;
        private const uint MB_TOPMOST = 0x40000u;
        private const int IDYES = 6;

        private static IntPtr window;

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc proc, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint pid);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder name, int max);

        [DllImport("user32.dll")]
        private static extern uint GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        private static extern uint SetWindowLong(IntPtr hWnd, int index, uint value);

        [DllImport("user32.dll")]
        private static extern bool SetLayeredWindowAttributes(
            IntPtr hWnd, uint key, byte alpha, uint flags);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(
            IntPtr hWnd, IntPtr after, int x, int y, int cx, int cy, uint flags);

        // Margins of -1 extend the DWM frame over the whole client area, which lets DWM composite
        // the window per pixel; margins of 0 switch that off again.
        private struct MARGINS
        {
            public int left;
            public int right;
            public int top;
            public int bottom;
        }
        [DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS margins);

        private struct POINT
        {
            public int x;
            public int y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(IntPtr hWnd, ref POINT point);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);

        private static IntPtr FindUnityWindow()
        {
            // Our own process, so we never end up re-styling someone
            // else's window that happens to share the class name.
            uint ourPid = (uint)System.Diagnostics.Process.GetCurrentProcess().Id;

            IntPtr found = IntPtr.Zero;
            var cls = new StringBuilder(64);

            EnumWindows((hWnd, _) =>
            {
                // Only windows that belong to this process are considered. The first one with
                // Unity's window class is taken, and returning false stops the enumeration there.
                GetWindowThreadProcessId(hWnd, out uint pid);
                if (pid != ourPid)
                {
                    return true;
                }

                cls.Clear();
                GetClassName(hWnd, cls, cls.Capacity);
                if (cls.ToString() != "UnityWndClass")
                {
                    return true;
                }

                found = hWnd;
                return false; // stop
            }, IntPtr.Zero);

            return found;
        }

        public static bool MakeTransparentClickThrough(bool topmost)
        {
            IntPtr hwnd = FindUnityWindow();
            if (hwnd == IntPtr.Zero)
            {
                Debug.LogWarning($"{nameof(WindowStart)}: could not find the Unity window.");
                return false;
            }

            window = hwnd;

            // No caption or border, so there is nothing to drag around by the title bar.
            SetWindowLong(hwnd, GWL_STYLE, WS_POPUP | WS_VISIBLE);

            uint exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            // The existing extended style is read first so that only these bits are added.
            // WS_EX_TRANSPARENT is what lets clicks through to the desktop.
            SetWindowLong(hwnd, GWL_EXSTYLE, exStyle | WS_EX_LAYERED | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW);

            // Opaque as a whole; whole-window alpha is separate from the per-pixel alpha below and would
            // otherwise darken the whole window.
            SetLayeredWindowAttributes(hwnd, 0, 255, LWA_ALPHA);
            SetPerPixelAlpha(true);

            // Applies the new styles and sets the window on top (or not), without moving or resizing it.
            SetWindowPos(hwnd, topmost ? HWND_TOPMOST : HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_FRAMECHANGED | SWP_SHOWWINDOW);
            return true;
        }

        // Composites the window per pixel, so transparent pixels reveal the desktop. Switched
        // off again while the screen is opaque.
        public static void SetPerPixelAlpha(bool enabled)
        {
            int inset = enabled ? -1 : 0;
            var margins = new MARGINS { left = inset, right = inset, top = inset, bottom = inset };
            DwmExtendFrameIntoClientArea(window, ref margins);
        }

        public static void SetClickThrough(bool clickThrough)
        {
            // Flips only the transparent bit, and skips the call when it is already in the wanted
            // state, since this can run every frame.
            uint exStyle = GetWindowLong(window, GWL_EXSTYLE);
            uint wanted = clickThrough ? exStyle | WS_EX_TRANSPARENT : exStyle & ~WS_EX_TRANSPARENT;
            if (wanted != exStyle)
            {
                SetWindowLong(window, GWL_EXSTYLE, wanted);
            }
        }

        // In the window's client space, flipped from Windows' top down origin to Unity's
        // bottom up one.
        public static bool TryGetCursorPosition(out Vector2 position)
        {
            position = Vector2.zero;
            if (!GetCursorPos(out POINT point) || !ScreenToClient(window, ref point))
            {
                return false;
            }

            // Windows counts y down from the top and Unity counts it up from the bottom, both from
            // 0. With a height of 1080, row 0 becomes 1079.
            position = new Vector2(point.x, Screen.height - 1 - point.y);
            return true;
        }

        public static bool Confirm(string title, string message) =>
            MessageBox(window, message, title, MB_YESNO | MB_ICONQUESTION | MB_DEFBUTTON2 | MB_SETFOREGROUND | MB_TOPMOST) == IDYES;
    }
}
