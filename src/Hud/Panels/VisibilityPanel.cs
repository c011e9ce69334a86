/*
 * Marker view type that ContentPanel collects and hides as switchable content.
 */
using Game.Controller;
using UnityEngine;

namespace Game.Hud.Panels
{
    public class VisibilityPanel : AbstractUiView
    {
    }
}
