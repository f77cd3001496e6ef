using JigLibX;
using JigLibX.Collision;


namespace JigLibX.Physics
{
    // A skin pair is considered when either skin belongs to an inactive
    // body other than the given one.
    public class FrozenCollisionPredicate : CollisionSkinPredicate2
    {
		private Body body;
		
		public FrozenCollisionPredicate(Body body)
		{
			this.body = body;
		}
		
        public override bool ConsiderSkinPair(CollisionSkin skin0, CollisionSkin skin1)
        {
            // Skins without an owner never count. Neither does the predicate's own body, even when
            // that body is inactive.
            if (skin0.Owner != null && skin0.Owner != this.body && 
                !skin0.Owner.IsActive)
            {
                return true;
            }

            if (skin1.Owner != null && skin1.Owner != this.body && 
                !skin1.Owner.IsActive)
            {
                return true;
            }

            return false;
        }
    }
}
