/*
 * The desktop layer service: the sorting order of the topmost managed layer (int.MinValue when
 * none is open), cancelling it, and whether a text is being edited.
 */
public interface IDesktopCancel
{
    int TopMostOrder();
    bool TryCancelTopMost();
    bool IsEditingText { get; }
}
