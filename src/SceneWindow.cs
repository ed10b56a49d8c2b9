using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A window inside the overlay. Its own camera, a child of it, draws the part of the world behind the
/// window into a texture, and the RawImage beside it shows that texture where the picture appears
/// inside the window. The camera's culling mask says which layers the window shows.
/// </summary>
public class SceneWindow : MonoBehaviour
{
    private static readonly List<SceneWindow> active = new();

    /// <summary>
    /// The windows enabled now, in the order they were enabled.
    /// </summary>
    public static IReadOnlyList<SceneWindow> Active => active;

    /// <summary>
    /// What its camera draws into. Null until the window's first LateUpdate, and made anew when the
    /// window's size changes.
    /// </summary>
    public RenderTexture Texture { get; private set; }

    /// <summary>
    /// The part of the world that the window covers.
    /// </summary>
    public Rect WorldRect
    {
        get
        {
            ((RectTransform)transform).GetWorldCorners(corners);
            return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
        }
    }

    private readonly Vector3[] corners = new Vector3[4];
    private RawImage picture;
    private Camera cam;

    /// <summary>
    /// Whether the window shows things on this layer.
    /// </summary>
    public bool Renders(int layer) => (cam.cullingMask & (1 << layer)) != 0;

    private void Awake()
    {
        picture = GetComponent<RawImage>();
        cam = GetComponentInChildren<Camera>();
    }

    private void OnEnable() => active.Add(this);

    private void OnDisable() => active.Remove(this);

    private void LateUpdate()
    {
        Rect rect = WorldRect;
        int width = Mathf.RoundToInt(rect.width);
        int height = Mathf.RoundToInt(rect.height);

        // A pixel for each unit of the window, so a window of another size needs another texture.
        if (Texture == null || Texture.width != width || Texture.height != height)
        {
            Destroy(Texture);
            Texture = new RenderTexture(width, height, 24);
            cam.targetTexture = Texture;
            picture.texture = Texture;
        }

        // Looking straight at the window's rect, so it draws just what lies behind the window.
        cam.orthographic = true;
        cam.orthographicSize = rect.height / 2f;
        cam.transform.position = new Vector3(rect.center.x, rect.center.y, cam.transform.position.z);
    }
}
