/*
 * Prepares a level for tests. Every board element is activated, and automatic routing and shunting
 * research are completed when the current main controller is a GameController. Every station is
 * set to auto-accept.
 */
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Train;
using UnityEngine;
using UnityEngine.Localization;

namespace Game.Level
{
    public class UnitTestLevel : Level
    {
        public UnitTestLevel(string levelName)
        {
            LevelScript = new UnitTestLevelScript();
        }

        /* Script first - script from the outside will be allowed to link inside */
        private class UnitTestLevelScript : LevelScript
        {
            /* Than start and init the baord (optional) */
            protected override void Start()
            {
                Ctx.Deps.GameBoard.ActivateAll();
                // The as-cast gives null for any other controller type, so research is completed
                // only under a GameController.
                if (MainControllerHolder.Current as GameController != null)
                {
                    Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.AutomaticRouting);
                    Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.Shunting);
                }
                Ctx.Deps.StationRepository.GetStations().ForEach(station => station.AutoAccept = true);
            }
        }
    }
}
