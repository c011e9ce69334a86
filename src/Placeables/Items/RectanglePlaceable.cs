namespace Game.Placeables.Items
{
    public class RectanglePlaceable : AddressablePlaceable
    {
        /// <summary>
        /// Opts in to saving. The base default is false.
        /// </summary>
        public override bool ShouldBeSaved => true;

        public RectanglePlaceable() : base("Placeables/Rectangle.prefab")
        {
        }
    }
}
