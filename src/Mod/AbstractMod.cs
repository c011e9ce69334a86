/*
 * Base class for game mods that supplies no-op async lifecycle hooks; each default yields once, so
 * awaiting callers resume asynchronously, while subclasses must provide a localized title and
 * description.
 */
using System.Threading.Tasks;
using Game.Context;
using UnityEngine;
using Utils;

namespace Game.Mod
{
    public abstract class AbstractMod : IGameMod
    {
        public abstract CachedLocalizedString Title { get; }
        public abstract CachedLocalizedString Description { get; }

        public virtual async Task OnEnable()
        {
            await Task.Yield();
        }

        public virtual async Task OnDisable()
        {
            await Task.Yield();
        }

        public virtual async Task OnContextChanged(IControllers dependencies)
        {
            await Task.Yield();
        }
    }
}
