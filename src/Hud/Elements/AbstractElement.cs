/*
 * Base for HUD elements that are spawned, configured from string arguments and optionally cleared.
 */
using UnityEngine;

namespace Game.Hud.Elements
{
    public abstract class AbstractElement : MonoBehaviour
    {
        public abstract void InitElement(string[] arguments);

        public virtual void Clear()
        {
        }
    }
}
