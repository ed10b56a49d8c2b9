/*
 * Each test builds a canvas holding two 400 by 400 windows, A and B, through Stage, then runs
 * frames with Player.Frame. The tests check SceneWindow's registry, textures and cameras and, with
 * overlap on, the crop images in A's container.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SceneWindowTests
{
    private SceneWindow a;
    private SceneWindow b;
    private RectTransform root;

    // A at (0, 0) and B at (300, 200), both 400 by 400, so they overlap in (300, 200) to (400, 400).
    private void Load(bool overlap = false) => Stage.Load(canvas =>
    {
        root = canvas;
        a = Stage.Window(canvas, "A", new Rect(0f, 0f, 400f, 400f), overlap);
        b = Stage.Window(canvas, "B", new Rect(300f, 200f, 400f, 400f), overlap);
    });

    /// <summary>
    /// Inactive objects count too, so a hidden crop or container is still found; none gives null,
    /// and two with one name throw.
    /// </summary>
    private RectTransform Find(string name) => root.GetComponentsInChildren<RectTransform>(true).SingleOrDefault(t => t.name == name);

    [Fact]
    public void WindowsAnswerFromTheScene()
    {
        Load();
        Camera view = b.GetComponentInChildren<Camera>();
        // Only layer 5's bit is cleared, so B drops that layer while A keeps the camera's default
        // mask of -1, every layer.
        view.cullingMask = ~(1 << 5);
        Assert.Equal(new[] { a, b }, SceneWindow.Active);
        // No frame has run yet, so LateUpdate has not made a texture.
        Assert.Null(b.Texture);

        Player.Frame();

        Assert.Equal(new Rect(300f, 200f, 400f, 400f), b.WorldRect);
        Assert.True(a.Renders(5));
        Assert.False(b.Renders(5));
        Assert.Equal((400, 400), (b.Texture.width, b.Texture.height));
        Assert.Same(b.Texture, view.targetTexture);
        Assert.Same(b.Texture, b.GetComponent<RawImage>().texture);
        // The camera sits at B's centre: 300 + 400 / 2 = 500 and 200 + 400 / 2 = 400, with half
        // the height, 200, as its orthographic size.
        Assert.Equal(new Vector3(500f, 400f), view.transform.position);
        Assert.Equal(200f, view.orthographicSize);
    }

    [Fact]
    public void ActiveKeepsEnablingOrderAndTextureFollowsSize()
    {
        Load();
        a.enabled = false;
        a.enabled = true;
        // Disabling A removes it from the list and enabling it appends it again, so it now follows
        // B.
        Assert.Equal(new[] { b, a }, SceneWindow.Active);

        Player.Frame();
        RenderTexture first = a.Texture;
        Player.Frame();
        Assert.Same(first, a.Texture);

        Stage.Place(a.transform, new Rect(0f, 0f, 200f, 100f));
        Player.Frame();
        // The old texture was destroyed. It only compares equal to null through Object's ==, so
        // Assert.Null, which checks the reference, would fail.
        Assert.True(first == null);
        Assert.Equal((200, 100), (a.Texture.width, a.Texture.height));
    }

    [Fact]
    public void OverlapShowsTheOtherWindowsPicture()
    {
        Load(overlap: true);
        Player.Frame();

        RectTransform container = Find("A Overlap");
        RawImage crop = container.GetComponentsInChildren<RawImage>(false).Single();
        Assert.Equal(a.transform.GetSiblingIndex() + 1, container.GetSiblingIndex());
        Assert.Equal(new Vector2(400f, 400f), container.offsetMax);
        Assert.Same(b.Texture, crop.texture);
        // The overlap (300, 200) to (400, 400) lies in B's texture at x 0 of 400 and y 0 of 400,
        // so the crop is 100 / 400 = 0.25 wide and 200 / 400 = 0.5 high. In A it spans from (300 /
        // 400, 200 / 400) to the top-right corner.
        Assert.Equal(new Rect(0f, 0f, 0.25f, 0.5f), crop.uvRect);
        Assert.Equal(new Vector2(0.75f, 0.5f), crop.rectTransform.anchorMin);
        Assert.Equal(Vector2.one, crop.rectTransform.anchorMax);
    }

    [Fact]
    public void CropsAreReusedAndLeftoversHidden()
    {
        Load(overlap: true);
        Player.Frame();
        RawImage crop = Find("A Overlap").GetComponentsInChildren<RawImage>(false).Single();

        Stage.Place(b.transform, new Rect(200f, 200f, 400f, 400f));
        Player.Frame();
        Assert.Same(crop, Find("A Overlap").GetComponentsInChildren<RawImage>(false).Single());
        // With B at (200, 200) the overlap is 200 by 200, half of B's texture each way.
        Assert.Equal(new Rect(0f, 0f, 0.5f, 0.5f), crop.uvRect);

        // B now only touches A's right edge, so there is no overlap left to show.
        Stage.Place(b.transform, new Rect(400f, 0f, 400f, 400f));
        Player.Frame();
        Assert.False(crop.gameObject.activeSelf);
        Assert.Null(crop.texture);
    }

    [Fact]
    public void ContainerStaysAfterTheWindowAndGoesWithIt()
    {
        Load(overlap: true);
        Player.Frame();
        RectTransform container = Find("A Overlap");

        // Moved to the last of the four places, the window leaves its container behind, which then follows it.
        a.transform.SetSiblingIndex(3);
        Player.Frame();
        Assert.Equal(a.transform.GetSiblingIndex() + 1, container.GetSiblingIndex());

        a.gameObject.SetActive(false);
        // Deactivating the window also deactivates its container.
        Assert.False(container.gameObject.activeSelf);

        Object.Destroy(a.gameObject);
        Assert.True(container == null);
    }

    [Fact]
    public void NothingIsShownWithoutAPicture()
    {
        Load(overlap: true);
        a.enabled = false;
        Player.Frame();
        Assert.Null(Find("A Overlap"));
    }
}
