using JigLibX.Math;

namespace JigLibX.Collision
{
    /// <summary>
    /// abstract base class which is passed to the CollisionSystem to prevent
    /// collisions (both checking and impulses) between certain CAB's
    /// </summary>
    public abstract class CollisionSkinPredicate1 {
        /// <summary>
        /// returns true if collisions are required, false otherwise
        /// </summary>
        public abstract bool ConsiderSkin(CollisionSkin skin0);
    }
}
