/*
 * Three states whose underlying values are 0, 1 and 2 in order.
 */
namespace Game
{
    public enum Balance { BALANCED, IMBALANCED, CRITICALLY_IMBALANCED }
}
