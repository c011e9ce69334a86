/*
 * Enumerates eight contract column identifiers, and Default is value zero, so an unset field holds
 * it.
 */
namespace Game.Hud.LeftPanel{
    public enum ContractColumns{
        Default, Number, TrainType, Next, Origin, Mandatory, Destination, Reward, 
    }
}
