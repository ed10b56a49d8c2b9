/// <summary>
/// A thing that reacts to a <see cref="WindowVisibility"/> changing, instead of
/// polling it. Put it on the same object as the <see cref="WindowVisibility"/>.
/// </summary>
public interface IWindowVisibilityListener
{
    /// <summary>
    /// Called each time the set of windows containing the object changes, including
    /// when the object is switched off while seen.
    /// </summary>
    void OnWindowVisibilityChanged(WindowVisibility visibility);
}
