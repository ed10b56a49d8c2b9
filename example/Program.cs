using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Prints the windows that its object is seen in, each time they change.
/// </summary>
public class PrintWhereSeen : MonoBehaviour, IWindowVisibilityListener
{
    public void OnWindowVisibilityChanged(WindowVisibility visibility) =>
        Debug.Log($"{name} is seen in: {(visibility.IsVisible ? string.Join(", ", visibility.VisibleIn.Select(window => window.name)) : "no window")}");
}

/// <summary>
/// Plays the engine's part: boots the player, loads one scene built as a scene file would hold it,
/// and runs frames until the game quits.
/// </summary>
public static class Program
{
    private const int Steps = 32;

    private static RectTransform root;
    private static RectTransform dragged;
    private static Transform walker;

    public static void Main()
    {
        Player.Boot();
        Player.LoadScene("Example", () =>
        {
            root = (RectTransform)new GameObject("Canvas", typeof(RectTransform)).transform;
            Window("Window A", new Rect(100f, 100f, 400f, 300f));
            dragged = Window("Window B", new Rect(700f, 250f, 400f, 300f));
            var go = new GameObject("Walker");
            go.AddComponent<SpriteRenderer>().size = new Vector2(20f, 20f);
            go.AddComponent<PrintWhereSeen>();
            go.AddComponent<WindowVisibility>();
            walker = go.transform;
        });

        bool overlay = false;
        string crops = "";
        int step = 0;
        do
        {
            // A step a frame: the walker crosses both windows from the left while B is dragged left over A.
            walker.position = new Vector3(step * 25f, 320f);
            Place(dragged, new Rect(700f - step * 15f, 250f, 400f, 300f));
            if (!Player.Frame())
            {
                break;
            }

            if (WindowStart.IsOverlayActive && !overlay)
            {
                overlay = true;
                Debug.Log("The overlay is active.");
            }

            string shown = string.Join("; ", root.GetComponentsInChildren<RawImage>(false)
                .Where(crop => crop.name.StartsWith("Crop"))
                .Select(crop => $"{crop.transform.parent.name} shows {SceneWindow.Active.First(window => window.Texture == crop.texture).name} at {crop.uvRect}"));
            if (shown != crops)
            {
                crops = shown;
                Debug.Log(shown.Length > 0 ? $"Crops: {shown}" : "No crops.");
            }

            if (++step > Steps)
            {
                step = 0;
                if (WindowStart.Confirm("Example", "The walk is over. Close the example?"))
                {
                    WindowStart.Quit();
                }
            }
        }
        while (true);
    }

    // A window: a RawImage, its own child camera, a SceneWindow and a WindowOverlap.
    private static RectTransform Window(string name, Rect rect)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var view = (RectTransform)go.transform;
        view.SetParent(root, false);
        Place(view, rect);
        go.AddComponent<RawImage>();
        new GameObject("Camera").AddComponent<Camera>().transform.SetParent(view, false);
        go.AddComponent<SceneWindow>();
        go.AddComponent<WindowOverlap>();
        return view;
    }

    private static void Place(RectTransform view, Rect rect)
    {
        view.anchorMin = view.anchorMax = Vector2.zero;
        view.offsetMin = rect.min;
        view.offsetMax = rect.max;
    }
}
