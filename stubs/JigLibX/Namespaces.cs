// Stand-in for the missing part of JigLibX: the Logging and Vehicles namespaces, which the code imports but does not use.
namespace JigLibX.Logging
{
    /// <summary>Placeholder so that the namespace exists.</summary>
    public static class LoggingPlaceholder { }
}

namespace JigLibX.Vehicles
{
    /// <summary>Placeholder so that the namespace exists.</summary>
    public static class VehiclesPlaceholder { }
}
