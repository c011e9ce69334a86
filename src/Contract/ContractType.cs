/*
 * The members have explicit integer values, so any integer cast from them keeps its meaning if the
 * members are reordered.
 */
namespace Game.Contract
{
    public enum ContractType
    {
        Recurrent = 0,
        OneOff = 1,
        Tutorial = 2,
    }
}
