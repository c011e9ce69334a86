/*
 * Five reuse modes, passed as the reuseMode argument to both contract-from-schedule methods.
 */
namespace Game.Contract
{
    public enum ReuseMode
    {
        ARRIVE_EXIT,
        ARRIVE_KEEP,
        REUSE_EXIT,
        REUSE_KEEP,
        ARRIVE_DISAPPEAR
    }
}
