/*
 * Checks that WindowVisibility reports which SceneWindow an object lies in, using two overlapping
 * windows and a moving thing built through Stage. Each test loads a scene, moves the thing and
 * runs Player.Frame so the component measures it again. It then compares the windows reported, the
 * names the listeners hear or the Changed count with an expected sequence. The fields a, b and
 * thing are set by the scene's build callback, so they hold only after a Load.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Hears every change, as the windows' names.
/// </summary>
public class Listener : MonoBehaviour, IWindowVisibilityListener
{
    /// <summary>
    /// One entry per notification, with the names joined by commas; an empty string means the
    /// object is in no window.
    /// </summary>
    public readonly List<string> heard = new();

    public void OnWindowVisibilityChanged(WindowVisibility visibility) =>
        heard.Add(string.Join(",", visibility.VisibleIn.Select(window => window.name)));
}

public class VisibilityTests
{
    private SceneWindow a;
    private SceneWindow b;
    private WindowVisibility thing;

    // A at (0, 0) and B at (300, 0), both 400 by 400, and a thing at (x, 200) drawn by a child of the
    // given size and layer.
    private void Load(float x, float size = 10f, float margin = 4f, int layer = 0) => Stage.Load(root =>
    {
        a = Stage.Window(root, "A", new Rect(0f, 0f, 400f, 400f));
        // B spans x 300 to 700, so x from 300 to 400 lies in both A and B.
        b = Stage.Window(root, "B", new Rect(300f, 0f, 400f, 400f));
        var go = new GameObject("Thing");
        go.transform.position = new Vector3(x, 200f);
        Part(go, 0f, layer).AddComponent<SpriteRenderer>().size = new Vector2(size, size);
        go.AddComponent<Listener>();
        thing = go.AddComponent<WindowVisibility>();
        Stage.Set(thing, "edgeMargin", margin);
    });

    /// <summary>
    /// A child of owner at local x, on the given layer, so the tests can place the thing's measured
    /// parts.
    /// </summary>
    private static GameObject Part(GameObject owner, float x, int layer = 0)
    {
        var part = new GameObject("Part") { layer = layer };
        part.transform.SetParent(owner.transform, false);
        part.transform.localPosition = new Vector3(x, 0f);
        return part;
    }

    /// <summary>
    /// One frame after the move lets the component measure the new place.
    /// </summary>
    private void MoveTo(float x)
    {
        thing.transform.position = new Vector3(x, 200f);
        Player.Frame();
    }

    [Fact]
    public void ListenersHearWhichWindowsTheObjectIsIn()
    {
        Load(x: -100f);
        Listener listener = thing.GetComponent<Listener>();

        Player.Frame();
        MoveTo(100f);
        MoveTo(350f);
        MoveTo(360f);
        MoveTo(900f);

        // The first frame reports the empty start. At 360 the thing is still in both windows, so
        // nothing is added, and 900 leaves both.
        Assert.Equal(new[] { "", "A", "A,B", "" }, listener.heard);
    }

    [Fact]
    public void DisabledListenersAreSkippedAndSwitchingOffLeavesEveryWindow()
    {
        Load(x: 100f);
        Listener listener = thing.GetComponent<Listener>();
        Listener disabled = thing.gameObject.AddComponent<Listener>();
        disabled.enabled = false;
        int changed = 0;
        thing.Changed += _ => changed++;
        Player.Frame();

        // Switching off clears the state at once, with no frame in between.
        thing.enabled = false;
        Assert.False(thing.IsVisible);
        Assert.False(thing.HasState);
        thing.enabled = true;
        Player.Frame();

        Assert.Equal(new[] { "A", "", "A" }, listener.heard);
        Assert.Empty(disabled.heard);
        Assert.Equal(3, changed);
    }

    [Fact]
    public void TheMarginHoldsTheStateAtAnEdge()
    {
        // A thing 2 wide, to the left of A's left edge at 0.
        Load(x: -3f, size: 2f);
        var seen = new List<bool>();
        foreach (float x in new[] { 2f, 5f, -3f, -6f })
        {
            MoveTo(x);
            seen.Add(thing.IsVisibleIn(a));
        }

        // The thing spans x-1 to x+1. Back at -3 it stays visible although it began there unseen,
        // so the earlier state decides within the margin of 4. At -6 its right side at -5 lies
        // beyond that margin.
        Assert.Equal(new[] { false, true, true, false }, seen);
    }

    [Fact]
    public void EachTestCountsWindowsThatRenderTheDrawnLayer()
    {
        // B covers x from 300 and does not draw layer 3, which the drawn child is on.
        Load(x: 0f, size: 100f, margin: 0f, layer: 3);
        b.GetComponentInChildren<Camera>().cullingMask = ~(1 << 3);

        var seen = new List<string>();
        foreach (VisibilityTest test in new[] { VisibilityTest.Overlaps, VisibilityTest.FullyInside, VisibilityTest.CenterInside })
        {
            Stage.Set(thing, "test", test);
            foreach (float x in new[] { 420f, 390f, 340f })
            {
                MoveTo(x);
                seen.Add(string.Join(",", thing.VisibleIn.Select(window => window.name)));
            }
        }

        // The thing spans x-50 to x+50, and only A counts. Overlaps sees A at all three places.
        // FullyInside sees it only at 340 (290 to 390). CenterInside sees it at 390 and 340 but
        // not at 420, which is past A's edge at 400.
        Assert.Equal(new[] { "A", "A", "A", "", "", "A", "", "A", "A" }, seen);
    }

    [Fact]
    public void MeasuresRenderersThenTheColliderThenTheLastMeasureThenTheRoot()
    {
        SpriteRenderer body = null;
        BoxCollider2D box = null;
        WindowVisibility bare = null;
        Stage.Load(root =>
        {
            a = Stage.Window(root, "A", new Rect(0f, 0f, 400f, 400f));
            var go = new GameObject("Thing");
            go.transform.position = new Vector3(-100f, 200f);
            // The sprite sits 150 right of the root, at x 50, inside A.
            body = Part(go, 150f).AddComponent<SpriteRenderer>();
            // Left out while inactive; counted, it would pull the middle out of A.
            GameObject far = Part(go, -1000f);
            far.AddComponent<SpriteRenderer>();
            far.SetActive(false);
            box = go.AddComponent<BoxCollider2D>();
            // The collider starts off, so the renderer is what gets measured first.
            box.enabled = false;
            thing = go.AddComponent<WindowVisibility>();
            bare = new GameObject("Bare").AddComponent<WindowVisibility>();
            bare.transform.position = new Vector3(50f, 200f);
        });
        foreach (WindowVisibility visibility in new[] { thing, bare })
        {
            Stage.Set(visibility, "test", VisibilityTest.CenterInside);
        }

        var seen = new List<bool>();
        Player.Frame();
        seen.Add(thing.IsVisible);
        // The last measure, 150 to the right of the root, follows the root.
        body.enabled = false;
        MoveTo(-300f);
        seen.Add(thing.IsVisible);
        MoveTo(-100f);
        seen.Add(thing.IsVisible);
        // The box sits on the root, whose middle at -100 is left of A.
        box.enabled = true;
        Player.Frame();
        seen.Add(thing.IsVisible);

        Assert.Equal(new[] { true, false, true, false }, seen);
        // Bare has neither a renderer nor a collider, so its root at x 50 is measured.
        Assert.True(bare.IsVisible);
    }
}
