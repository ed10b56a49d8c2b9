using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Copies the overlapping parts of the other windows' pictures on top of this
/// window's own, so a picture keeps showing what is really on the desktop while
/// another window is dragged over it.
///
/// Attach it next to <see cref="SceneWindow"/>, where the picture appears inside
/// the window. The script makes a copy of the window's UI beside that picture and
/// clips it to the other windows.
/// </summary>
[RequireComponent(typeof(SceneWindow))]
[DefaultExecutionOrder(100)]
public class WindowOverlap : MonoBehaviour
{
    private SceneWindow window;

    // Where the picture goes, and the UI whose layout the container copies.
    private RectTransform view;
    private RectTransform container;

    // One crop per window caught behind this one. Made the first time they are
    // needed, then reused, so a busy desktop does not allocate each frame.
    private readonly List<RawImage> crops = new();

    private void Awake()
    {
        window = GetComponent<SceneWindow>();
        view = (RectTransform)transform;
    }

    private void OnDisable()
    {
        // Disabled with the window, so closing one does not leave its pictures stuck
        // over the windows still open.
        if (container != null)
        {
            container.gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (container != null)
        {
            // The container lives under the view's parent rather than under this object, so it is
            // not removed along with it and has to be destroyed here.
            Destroy(container.gameObject);
        }
    }

    private void LateUpdate()
    {
        // Nothing has been drawn for this window yet, so there is no picture to keep up to date.
        if (window.Texture == null)
        {
            if (container != null)
            {
                container.gameObject.SetActive(false);
            }
            return;
        }

        if (container == null)
        {
            CreateContainer();
        }
        // Turned back on every frame, since OnDisable or a frame without a texture can have
        // switched it off.
        container.gameObject.SetActive(true);

        // Runs late in the frame, so the view has already been laid out for it.
        MatchView();

        Rect mine = window.WorldRect;
        int used = 0;

        // Crops are handed out in order, so the first overlapping window always gets crop 0 and no
        // two windows share a crop within a frame.
        foreach (SceneWindow other in SceneWindow.Active)
        {
            if (other == window || other.Texture == null)
            {
                continue;
            }

            Rect theirs = other.WorldRect;
            if (!Intersect(mine, theirs, out Rect overlap))
            {
                continue;
            }

            // Counted only for windows that really overlap, so the loop below can switch off every
            // crop from here on.
            RawImage crop = Crop(used++);
            crop.texture = other.Texture;
            // The crop picks out the same stretch of the other window's picture that the overlap covers.
            crop.uvRect = Normalize(overlap, theirs);

            // Where the overlap falls inside this window, as parts of its size.
            Rect inMine = Normalize(overlap, mine);
            crop.rectTransform.anchorMin = inMine.min;
            crop.rectTransform.anchorMax = inMine.max;
        }

        // Anything left over from an earlier frame has nothing to show now.
        for (int i = used; i < crops.Count; i++)
        {
            // The texture is dropped as well, so a hidden crop no longer refers to the picture of
            // a window that may since have closed.
            crops[i].texture = null;
            crops[i].gameObject.SetActive(false);
        }
    }

    private void CreateContainer()
    {
        GameObject go = new(name + " Overlap", typeof(RectTransform));
        go.layer = gameObject.layer;

        container = (RectTransform)go.transform;
        // Beside the window in the hierarchy.
        container.SetParent(view.parent, false);
    }

    private void MatchView()
    {
        // A window can be moved to another parent at runtime, and the copy only lines up with it
        // while both share the same parent.
        if (container.parent != view.parent)
        {
            container.SetParent(view.parent, false);
        }

        container.anchorMin = view.anchorMin;
        container.anchorMax = view.anchorMax;
        container.pivot = view.pivot;
        container.offsetMin = view.offsetMin;
        container.offsetMax = view.offsetMax;
        container.localScale = view.localScale;
        container.localRotation = view.localRotation;

        int viewIndex = view.GetSiblingIndex();
        // Moving a child later in the list shifts the ones after it down by one, so when the
        // container sits before the view the target is the view's own index. With the view at 5
        // and the container at 2, asking for 5 leaves the container directly after the view, which
        // keeps it drawn on top of the window's own UI.
        int wanted = container.GetSiblingIndex() < viewIndex ? viewIndex : viewIndex + 1;
        if (container.GetSiblingIndex() != wanted)
        {
            container.SetSiblingIndex(wanted);
        }
    }

    private RawImage Crop(int index)
    {
        if (index < crops.Count)
        {
            crops[index].gameObject.SetActive(true);
            return crops[index];
        }

        GameObject go = new($"Crop {index}", typeof(RectTransform)) { layer = gameObject.layer };
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(container, false);
        // Stretched over the whole container, then pulled back in to the overlap itself.
        rt.offsetMin = rt.offsetMax = Vector2.zero;

        RawImage raw = go.AddComponent<RawImage>();
        // Not a raycast target, so clicks go through to whatever is underneath.
        raw.raycastTarget = false;

        crops.Add(raw);
        return raw;
    }

    // The part both rects cover, or nothing when they do not overlap at all.
    private static bool Intersect(Rect a, Rect b, out Rect overlap)
    {
        // Where the rects do not meet, the max of the mins comes out past the min of the maxes,
        // giving a zero or negative size, which the test below treats as no overlap. Rects that
        // only touch at an edge count as not overlapping.
        overlap = Rect.MinMaxRect(
            Mathf.Max(a.xMin, b.xMin), Mathf.Max(a.yMin, b.yMin),
            Mathf.Min(a.xMax, b.xMax), Mathf.Min(a.yMax, b.yMax));
        return overlap.width > 0f && overlap.height > 0f;
    }

    // rect written as parts of frame's width and height, which is what a crop's uvRect is.
    private static Rect Normalize(Rect rect, Rect frame) => Rect.MinMaxRect(
        (rect.xMin - frame.xMin) / frame.width, (rect.yMin - frame.yMin) / frame.height,
        (rect.xMax - frame.xMin) / frame.width, (rect.yMax - frame.yMin) / frame.height);
}
