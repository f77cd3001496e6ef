using Microsoft.Xna.Framework;
using JigLibX.Math;
using JigLibX.Geometry;
using JigLibX.Collision;

namespace JigLibX.Geometry
{
    /// <summary>
    /// Struct that includes all the information about the mass/inertia/density of a
    /// primitive
    /// </summary>
    public struct PrimitiveProperties
    {
        /// <summary>
        /// Whether we're dealing with solid or a shell
        /// </summary>
        public enum MassDistributionEnum { Solid, Shell };

        /// <summary>
        /// Selects a filled body or a hollow shell.
        /// </summary>
        public MassDistributionEnum MassDistribution;

        /// <summary>
        /// Whether the singleMass is actually mass or density
        /// </summary>
        public enum MassTypeEnum { Mass, Density };

        public MassTypeEnum MassType;

        /// <summary>
        /// Read as total mass or as per-volume density according to MassType.
        /// </summary>
        public float MassOrDensity;

        public PrimitiveProperties(MassDistributionEnum massDistribution, MassTypeEnum massType, float massOrDensity)
        {
            MassDistribution = massDistribution;
            MassOrDensity = massOrDensity;
            MassType = massType;
        }
    }
}
