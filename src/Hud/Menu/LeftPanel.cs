/*
 * Base view for left-side panels: each one hides itself on the CloseAllPanels event, and Close
 * routes to the editor's or the game's menu buttons depending on the current mode.
 */
using Game.Context;
using Game.Controller;
using Game.Hud.Menu;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Hud.Menu
{
    public class LeftPanel : AbstractUiView
    {
        [HideInInspector] public GameButtons GameButtons;

        protected override void Awake()
        {
            base.Awake();

            Deps.EventManager.CloseAllPanels += Hide;
        }

        void OnDestroy()
        {
            Context.Ctx.Deps.EventManager.CloseAllPanels -= Hide;
        }

        public void Close()
        {
            if (Context.Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                Deps.EditorController.EditorGameButtons.CloseAll();
            }
            else
            {
                Deps.GameButtons.CloseAll();
            }
        }

       
    }
}
