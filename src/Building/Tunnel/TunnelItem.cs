/*
 * Tunnel building item unlocked by the Tunnels research, priced in currency by length rather than
 * kept in inventory.
 */
using System;

namespace Game.Building.Tunnel
{
    public class TunnelItem : SingleResearchBuildingItem
    {
        private const float TunnelBuyExponent = 1.2f;

        public override string Id => "tunnel";
        protected override string LsKey => "buttons_build_tunnel_title";
        public override BuildingCategory Category => BuildingCategory.Connections;
        public override string FontIcon => "\uF557";
        public override string ImageIcon => null;
        public override int? BuyPrice => 20;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => false;
        
        protected override string PrefabAddress => "Assets/Prefabs/Tunnel Portal Prefab.prefab";

        public TunnelItem() : base (ResearchController.Research.Tunnels) {}

        public int Price(float length)
        {
            // Cost grows faster than length: BuyPrice times length to the power 1.2, passed with
            // 500 to MathUtils.Ceiling. A length of 10 gives 20 × 15.85 ≈ 317 before that call.
            return Utils.MathUtils.Ceiling(BuyPrice.Value * Math.Pow(length, TunnelBuyExponent), 500);
        }
    }
}
