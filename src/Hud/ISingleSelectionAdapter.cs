/*
 * Index-based access to a single-selection list. Setting a selection can optionally fire an event.
 */
namespace Game.Hud
{
    public interface ISingleSelectionAdapter
    {
        int Count { get; }
        bool IsSelected(int indexOf);
        void SetSelected(int indexOf, bool fireEvent);
    }
}
