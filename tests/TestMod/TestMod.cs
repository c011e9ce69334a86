using System.Threading.Tasks;
using Game.Context;
using Game.Mod;
using UnityEngine;
using Utils;

namespace TestMod
{
    /// <summary>
    /// A mod for the tests: it logs when it is enabled and each context that it is told of.
    /// </summary>
    public class TestMod : AbstractMod
    {
        public override CachedLocalizedString Title => null;

        public override CachedLocalizedString Description => null;

        public override Task OnEnable()
        {
            Debug.Log("TestMod enabled");
            return base.OnEnable();
        }

        public override Task OnContextChanged(IControllers dependencies)
        {
            Debug.Log("TestMod context " + dependencies.CurrentMode);
            return base.OnContextChanged(dependencies);
        }
    }
}
