using JigLibX.Geometry;
using JigLibX.Math;
using Microsoft.Xna.Framework;

namespace JigLibX.Collision
{
    /// <summary>
    /// Implementations decide, for each pair of skins, whether collision detection tests that pair.
    /// </summary>
    public abstract class CollisionSkinPredicate2
    {

      /// <summary>
      /// Does this skin pair need to be checked?
      /// </summary>
      public abstract bool ConsiderSkinPair(CollisionSkin skin0, CollisionSkin skin1);
    }

}
