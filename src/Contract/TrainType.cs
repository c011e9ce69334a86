/*
 * Train categories used by contracts, by localization methods and by
 * ITrainRepository.GetTrainByTypeAndNumber.
 */
namespace Game.Contract
{
    public enum TrainType
    {
        FREIGHT,
        IC,
        REG,
        COMMUTER,
        URBAN
    }
}
