using Mimebex.Engineering.Process.Flowsheet;

namespace Mimebex.Engineering.Process.Specs;

/// <summary>
/// Where a set spec reads the values it uses to compute its manipulated value. Each source names one
/// place in the solved flowsheet.
/// </summary>
public abstract record SetSource
{
    /// <summary>
    /// The private constructor means only the nested records below can derive, so these four kinds
    /// are the complete set of sources.
    /// </summary>
    private SetSource() { }

    /// <summary>
    /// The named unit's result.
    /// </summary>
    public static SetSource Unit(string unit) => new UnitResult(unit);

    /// <summary>
    /// A named outlet port of a unit.
    /// </summary>
    public static SetSource Outlet(string unit, string port) => new OutletPort(unit, port);

    /// <summary>
    /// A named stream edge.
    /// </summary>
    public static SetSource Stream(string edge) => new StreamEdge(edge);

    /// <summary>
    /// A feed unit's port stream.
    /// </summary>
    public static SetSource Feed(string unit, string port) => new BoundaryFeed(unit, port);

    /// <summary>The named unit's result.</summary>
    public sealed record UnitResult : SetSource
    {
        private readonly string _name;

        /// <summary>
        /// Internal, so outside the assembly a source is made only through the factory methods
        /// above.
        /// </summary>
        internal UnitResult(string unit)
        {
            // Null, empty and whitespace-only names all throw ArgumentException, so a source
            // always holds a usable name.
            if (string.IsNullOrWhiteSpace(unit))
                throw new ArgumentException("A set source needs a unit name.", nameof(unit));
            _name = unit;
        }

        public string Name => _name;
    }

    /// <summary>A named outlet port of a unit.</summary>
    public sealed record OutletPort : SetSource
    {
        private readonly string _unit;
        private readonly string _port;

        /// <summary>
        /// The unit is checked before the port, so when both are blank the error names the unit.
        /// </summary>
        internal OutletPort(string unit, string port)
        {
            if (string.IsNullOrWhiteSpace(unit))
                throw new ArgumentException("A set source needs a unit name.", nameof(unit));
            if (string.IsNullOrWhiteSpace(port))
                throw new ArgumentException("A set source needs a port name.", nameof(port));
            _unit = unit;
            _port = port;
        }

        public string UnitName => _unit;

        public string Port => _port;
    }

    /// <summary>A named stream edge.</summary>
    public sealed record StreamEdge : SetSource
    {
        /// <summary>
        /// Record equality compares these private fields, so two sources naming the same place are
        /// equal.
        /// </summary>
        private readonly string _edge;

        internal StreamEdge(string edge)
        {
            if (string.IsNullOrWhiteSpace(edge))
                throw new ArgumentException("A set source needs an edge name.", nameof(edge));
            _edge = edge;
        }

        public string Edge => _edge;
    }

    /// <summary>A feed unit's port stream.</summary>
    public sealed record BoundaryFeed : SetSource
    {
        private readonly string _unit;
        private readonly string _port;

        internal BoundaryFeed(string unit, string port)
        {
            if (string.IsNullOrWhiteSpace(unit))
                throw new ArgumentException("A set source needs a unit name.", nameof(unit));
            if (string.IsNullOrWhiteSpace(port))
                throw new ArgumentException("A set source needs a port name.", nameof(port));
            _unit = unit;
            _port = port;
        }

        public string UnitName => _unit;

        public string Port => _port;
    }
}
