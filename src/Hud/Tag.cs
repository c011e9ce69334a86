/*
 * Declares a label that is shown or hidden, takes a standard text and an optional hover text, and
 * is told when the pointer enters or leaves.
 */
namespace Game.Hud
{
    public interface Tag
    {
        public void Show();
        public void SetText(string standardLabel, string onHoverLabel=null);
        public void Hide();
        public void OnPointerEnter();
        public void OnPointerExit();
    }
}
