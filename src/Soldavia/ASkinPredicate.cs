/*
 * Collision-skin filter that rejects skins owned by a Character body and accepts every other skin,
 * including ones with no owner.
 */
namespace Soldavia
{
    using JigLibX.Collision;
    using JigLibX.Geometry;
    using JigLibX.Physics;

    class ASkinPredicate : CollisionSkinPredicate1
    {
        public override bool ConsiderSkin(CollisionSkin skin0)
        {
            if (skin0.Owner is Character)
                return false;
            else
                return true;
        }
    }
}
