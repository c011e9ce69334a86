/*
 * Three categories that IBuildingItemRepository.GetItems can filter building items by.
 */
namespace Game.Building
{
    public enum BuildingCategory
    {
        Connections,
        Signals,
        Sensors
    }
}
