/*
 * Enumerates two train operation modes; Regular is value zero and so the default.
 */
namespace Game.Train
{
    public enum OperationMode
    {
        Regular,
        Shunting
    }
}
