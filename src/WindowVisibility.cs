using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Works out which windows an object is inside, and which it has left.
///
/// First drop it in the root of whatever is meant to be seen or unseen. Then add
/// something that listens:
///
///     public class ActivateWhenSeen : MonoBehaviour, IWindowVisibilityListener
///     {
///         public void OnWindowVisibilityChanged(WindowVisibility visibility)
///         {
///             gameObject.SetActive(visibility.IsVisible);
///         }
///     }
///
/// Where it is measured to be is worked out from its own renderers, so whatever
/// child part the object is built from is included and nothing has to be lined up
/// by hand. If there is nothing to measure, the root's position is used instead.
/// </summary>
public class WindowVisibility : MonoBehaviour
{
    [Tooltip("How much of the object has to be inside a window for it to count as seen.")]
    [SerializeField] private VisibilityTest test = VisibilityTest.Overlaps;

    [Tooltip("World units. A seen object has to get this far past a window's edge to be hidden again, and a hidden one this far inside to be seen, so it doesn't flicker while sitting on the edge.")]
    [SerializeField, Min(0f)] private float edgeMargin = 4f;

    /// <summary>
    /// False until the first check, since at that point it is not known whether it is seen at all.
    /// </summary>
    public bool HasState { get; private set; }

    /// <summary>
    /// True while at least one window still contains it.
    /// </summary>
    public bool IsVisible => visibleIn.Count > 0;

    /// <summary>
    /// The windows currently containing it. More than one at a time is normal here,
    /// since any number of windows can be open at once.
    /// </summary>
    public IReadOnlyList<SceneWindow> VisibleIn => visibleIn;

    public bool IsVisibleIn(SceneWindow window) => visibleIn.Contains(window);

    /// <summary>
    /// Fires whenever that set changes, in addition to the listeners below.
    /// </summary>
    public event Action<WindowVisibility> Changed;

    private IWindowVisibilityListener[] listeners;
    private readonly List<SceneWindow> visibleIn = new();
    private readonly List<SceneWindow> next = new();

    private void Awake()
    {
        listeners = GetComponents<IWindowVisibilityListener>();
        bodies = GetComponentsInChildren<Renderer>(true);
        bodyCollider = GetComponent<Collider2D>();
    }

    private void OnDisable()
    {
        // Gone is the same as having left every window, so without this an object
        // that is switched off while seen would read as still seen.
        bool wasVisible = IsVisible;
        visibleIn.Clear();
        // Cleared so the next LateUpdate after being switched back on reports its state again,
        // even if the set of windows is unchanged.
        HasState = false;

        if (wasVisible)
        {
            Notify();
        }
    }

    private void LateUpdate()
    {
        Rect bounds = WorldBounds();
        // The layer of the first renderer is used when there is one, since the drawn child can sit
        // on a different layer from the root.
        int layer = bodies.Length > 0 && bodies[0] != null ? bodies[0].gameObject.layer : gameObject.layer;

        next.Clear();

        // A small amount away from the edge either way, so sitting still right on it
        // does not read as crossing back and forth.
        foreach (SceneWindow window in SceneWindow.Active)
        {
            if (!window.Renders(layer))
            {
                continue;
            }

            // A window the object is already in gets a larger rect and one it is not in gets a
            // smaller one. With a margin of 4, the object has to go 4 units past the edge to leave
            // and come 4 units inside to enter.
            float amount = visibleIn.Contains(window) ? edgeMargin : -edgeMargin;
            if (Passes(bounds, Expand(window.WorldRect, amount)))
            {
                next.Add(window);
            }
        }

        // Only the transition is of interest. Where it sits still nothing is due, and
        // listeners can do fairly heavy work on a change.
        if (HasState && SameWindows())
        {
            return;
        }

        visibleIn.Clear();
        visibleIn.AddRange(next);
        HasState = true;
        Notify();
    }

    private Renderer[] bodies;
    private Collider2D bodyCollider;
    private Vector2 boundsOffset;
    private Vector2 boundsSize;
    private bool hasBounds;

    // Where the things drawn by this object and all its children are, worked out from
    // their enabled renderers.
    //
    // Children fade, blink and deactivate, so when there is nothing to measure the last
    // measure is kept, relative to the root, rather than going back to the bare transform.
    private Rect WorldBounds()
    {
        Vector2 root = transform.position;
        Bounds? measured = null;

        foreach (Renderer body in bodies)
        {
            if (body == null || !body.enabled || !body.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (measured is Bounds b)
            {
                b.Encapsulate(body.bounds);
                measured = b;
            }
            else
            {
                measured = body.bounds;
            }
        }

        // Nothing drawn, but a 2D collider can still say where it is, which covers a
        // part that is only there to get in the way.
        if (measured == null && bodyCollider != null && bodyCollider.enabled)
        {
            measured = bodyCollider.bounds;
        }

        // Only a fresh measurement updates the stored offset and size. With nothing measured, the
        // old box follows the root as it moves.
        if (measured is Bounds m)
        {
            boundsOffset = (Vector2)m.center - root;
            boundsSize = m.size;
            hasBounds = true;
        }

        if (!hasBounds)
        {
            // Before anything has ever been measured, the object counts as a point at its root.
            return new Rect(root, Vector2.zero);
        }

        Vector2 center = root + boundsOffset;
        return new Rect(center - boundsSize * 0.5f, boundsSize);
    }

    private bool Passes(Rect bounds, Rect window)
    {
        // A window whose margin-shrunken rect has no size left takes in nothing, so a window
        // smaller than twice the margin can never pick up a hidden object.
        if (window.width <= 0f || window.height <= 0f)
        {
            return false;
        }

        switch (test)
        {
            case VisibilityTest.FullyInside:
                return bounds.xMin >= window.xMin && bounds.xMax <= window.xMax
                    && bounds.yMin >= window.yMin && bounds.yMax <= window.yMax;

            case VisibilityTest.CenterInside:
                return window.Contains(bounds.center);

            default:
                return bounds.xMin <= window.xMax && bounds.xMax >= window.xMin
                    && bounds.yMin <= window.yMax && bounds.yMax >= window.yMin;
        }
    }

    private static Rect Expand(Rect rect, float amount) => Rect.MinMaxRect(
        rect.xMin - amount, rect.yMin - amount, rect.xMax + amount, rect.yMax + amount);

    private bool SameWindows()
    {
        // The order of the windows is ignored. Equal counts plus every new window already being
        // present means the same set, since a window is added at most once per frame.
        if (next.Count != visibleIn.Count)
        {
            return false;
        }

        for (int i = 0; i < next.Count; i++)
        {
            if (!visibleIn.Contains(next[i]))
            {
                return false;
            }
        }

        return true;
    }

    private void Notify()
    {
        foreach (IWindowVisibilityListener listener in listeners)
        {
            // Listeners that are not Behaviours are always called. Behaviours are called only
            // while active and enabled, and destroyed ones are skipped.
            if (listener is not Behaviour behaviour || (behaviour != null && behaviour.isActiveAndEnabled))
            {
                listener.OnWindowVisibilityChanged(this);
            }
        }
        Changed?.Invoke(this);
    }
}
