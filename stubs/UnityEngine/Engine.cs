// A stand-in for the Unity engine, not a rebuild and with no renderer: its cameras, renderers,
// textures, screen, input and attributes, with only the members that the scripts, the start and
// the tests call.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class SerializeField : Attribute
    {
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }

    /// <summary>
    /// Scripts with a lower order run before those with a higher one, in every message of a frame.
    /// </summary>
    public class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) => this.order = order;

        public int order { get; }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad,
        BeforeSceneLoad,
    }

    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) => this.loadType = loadType;

        public RuntimeInitializeLoadType loadType { get; }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
    }

    /// <summary>
    /// Holds what it would draw with, and draws nothing.
    /// </summary>
    public class Camera : Behaviour
    {
        public int cullingMask = -1;
        public float depth;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;
        public bool allowHDR = true;
        public RenderTexture targetTexture;
        public bool orthographic;
        public float orthographicSize = 5f;

        /// <summary>
        /// The enabled cameras of active objects.
        /// </summary>
        public static Camera[] allCameras => Player.behaviours.OfType<Camera>().Where(camera => camera.isActiveAndEnabled).ToArray();
    }

    public abstract class Renderer : Component
    {
        public bool enabled = true;

        public abstract Bounds bounds { get; }
    }

    /// <summary>
    /// A sprite of its size around its position.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds => new(transform.position, size);
    }

    public abstract class Collider2D : Behaviour
    {
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds => new(transform.position, size);
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public enum FullScreenMode
    {
        FullScreenWindow,
        Windowed,
    }

    public static class Screen
    {
        private static (int, int, FullScreenMode)? pending;

        /// <summary>
        /// The desktop's size, which is fixed here.
        /// </summary>
        public static Resolution currentResolution => new() { width = 1920, height = 1080 };

        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.Windowed;

        /// <summary>
        /// Takes effect at the start of the next frame.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode mode) => pending = (width, height, mode);

        internal static void Apply()
        {
            if (pending is { } next)
            {
                (width, height, fullScreenMode) = next;
                pending = null;
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// The real time since the last frame, in seconds.
        /// </summary>
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Null, as there is no graphics device here.
        /// </summary>
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
    }

    public static class Application
    {
        public static bool runInBackground { get; set; }

        /// <summary>
        /// The player runs no more frames after this.
        /// </summary>
        public static void Quit() => Player.quit = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.Error.WriteLine(message);
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2,
        Null = 4,
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds the texture it would show over its rect.
    /// </summary>
    public class RawImage : MonoBehaviour
    {
        public Texture texture;
        public Rect uvRect = new(0f, 0f, 1f, 1f);
        public bool raycastTarget = true;

        public RectTransform rectTransform => (RectTransform)transform;
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The mouse, where one is plugged in; there is none until the start or a test sets one.
    /// </summary>
    public class Mouse
    {
        public static Mouse current { get; set; }

        public Vector2Control position { get; } = new();
    }

    public class Vector2Control
    {
        public Vector2 value;

        public Vector2 ReadValue() => value;
    }
}
