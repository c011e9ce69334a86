/*
 * Declares a node detail view: SetNode gives it a Node, Show and Hide switch it on and off, and a
 * separate call updates its copy and paste buttons.
 */
using Game.Railroad;

namespace Game.Hud.NodePanel
{
   public interface INodeDetail
   {
      public void SetNode(Node node);
      public void Show();
      public void Hide();
      public void UpdateCopyPasteButtonsVisibility();
   }
}
