/// <summary>
/// How much of a watched object has to be inside a window to count as seen there.
/// </summary>
public enum VisibilityTest
{
    /// <summary>
    /// Any part of it reaching inside counts.
    /// </summary>
    Overlaps,

    /// <summary>
    /// All of it has to be inside.
    /// </summary>
    FullyInside,

    /// <summary>
    /// Only the middle being inside counts.
    /// </summary>
    CenterInside,
}
