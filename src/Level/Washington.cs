/*
 * Starts the Washington level by buying four extra station tracks at Riverdale, Benning and East
 * Market, then leaving buy mode. It then resets every track's maximum speed and points the camera
 * at the new tracks. The wallet is filled for the purchases and then set back to its starting
 * amount.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Hud.Notification;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Level
{
    public class Washington: Level
    {
        public Washington()
        {
            LevelScript = new WashingtonScript();
        }

        /* Script first - script from the outside will be allowed to link inside */
        private class WashingtonScript : LevelScript
        {
            /* Than start and init the baord (optional) */
            protected override void Start()
            {
                // The balance is read before InitWallet(100000) so that the final InitWallet can
                // put it back, leaving the purchases without cost to the player.
                var currentMoney = Ctx.Deps.LevelController.Wallet.MoneyAmount;

                var newTracks = new List<Node>();
                
                Ctx.Deps.LevelController.Wallet.InitWallet(100000);

                // Each bought track is collected so the camera can focus on exactly these new
                // tracks.
                newTracks.Add(Ctx.Deps.GameControllers.BuyController.BuyStationTrack("Riverdale", 2));
                newTracks.Add(Ctx.Deps.GameControllers.BuyController.BuyStationTrack("Riverdale", 3));
                newTracks.Add(Ctx.Deps.GameControllers.BuyController.BuyStationTrack("Benning", 2));
                newTracks.Add(Ctx.Deps.GameControllers.BuyController.BuyStationTrack("East Market", 1));

                Ctx.Deps.GameControllers.BuyController.SwitchFromBuyMode();

                Ctx.Deps.NodeRepository.GetNodes().OfType<Track>().ForEach(track => track.ResetMaxSpeed());

                Ctx.Deps.CameraController.FocusCameraToObjects(newTracks, true, true, false);
                
                Ctx.Deps.LevelController.Wallet.InitWallet(currentMoney);
            }
        }
    }
}
