/*
 * Declares a mod with a localized title and description and three async hooks: enable, disable,
 * and a context change that receives an IControllers.
 */
using System.Threading.Tasks;
using Game.Context;
using Utils;

namespace Game.Mod
{
   public interface IGameMod
   {
      CachedLocalizedString Title { get; }
      CachedLocalizedString Description { get; }
      Task OnEnable();
      Task OnDisable();
      Task OnContextChanged(IControllers dependencies);
   }
}
