/*
 * Declares a modal that adds nothing to AbstractModal's own behavior.
 */
using Game.Train;

namespace Game.Hud.Modals
{
    public class StopContractRejectionModal : AbstractModal
    {
    }
}
