namespace Mimebex.Engineering.Process.Specs
{
#pragma warning disable STS0040, IDE0040
    /// <summary>
    /// What a set specification may read from the solved flowsheet: only the streams, units,
    /// outlets and feeds it declares as its sources. Reading anything else is refused, so
    /// a set cannot depend on a value its declaration does not show.
    /// </summary>
    public sealed class SetContext
    {
        private readonly SetSpec _spec;
        private readonly Func<string, MaterialStream> _stream;
        private readonly Func<string, EnergyStream> _energy;
        private readonly Func<string, Flowsheet.SolvedUnit> _unit;
        private readonly Func<string, string, MaterialStream> _outlet;
        private readonly Func<string, string, EnergyStream> _energyOutlet;
        private readonly Func<string, string, MaterialStream> _feed;

        /// <summary>
        /// The readers come from the solving side. This class only puts the declaration checks in
        /// front of them.
        /// </summary>
        internal SetContext(
            SetSpec spec,
            Func<string, MaterialStream> stream,
            Func<string, EnergyStream> energy,
            Func<string, Flowsheet.SolvedUnit> unit,
            Func<string, string, MaterialStream> outlet,
            Func<string, string, EnergyStream> energyOutlet,
            Func<string, string, MaterialStream> feed)
        {
            _spec = spec;
            _stream = stream;
            _energy = energy;
            _unit = unit;
            _outlet = outlet;
            _energyOutlet = energyOutlet;
            _feed = feed;
        }

        /// <summary>Reads a declared material stream.</summary>
        /// <param name="edge">The stream's edge name.</param>
        public MaterialStream Stream(string edge)
        {
            // A blank name is refused before the declaration check, as an argument error rather
            // than a SetSourceException.
            ArgumentException.ThrowIfNullOrWhiteSpace(edge);

            if (!DeclaresStream(edge))
            {
                throw new SetSourceException(
                    _spec.Name, $"Set '{_spec.Name}' read stream '{edge}', which it does not declare.");
            }

            return _stream(edge);
        }

        /// <summary>Reads a declared energy stream.</summary>
        /// <param name="edge">The stream's edge name.</param>
        public EnergyStream Energy(string edge)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(edge);

            // Checked against stream declarations, as Stream is, so one declared edge allows both
            // a material and an energy read.
            if (!DeclaresStream(edge))
            {
                throw new SetSourceException(
                    _spec.Name, $"Set '{_spec.Name}' read stream '{edge}', which it does not declare.");
            }

            return _energy(edge);
        }

        /// <summary>Reads a declared unit's solved result.</summary>
        /// <param name="name">The unit's name.</param>
        public Flowsheet.SolvedUnit Unit(string name)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(name);

            if (!DeclaresUnit(name))
            {
                throw new SetSourceException(
                    _spec.Name, $"Set '{_spec.Name}' read unit '{name}', which it does not declare.");
            }

            return _unit(name);
        }

        /// <summary>Reads the value a declared calculator unit computed.</summary>
        /// <param name="calculator">The calculator's unit name.</param>
        public double Calculated(string calculator)
        {
            // Goes through Unit, so the calculator must be declared as a unit result. An
            // undeclared one fails with the does-not-declare message before its type is checked.
            if (Unit(calculator).Result is not UnitOps.CalculatorReport report)
            {
                throw new SetSourceException(
                    _spec.Name, $"Set '{_spec.Name}' read '{calculator}' as a calculator, which it is not.");
            }

            return report.Value;
        }

        /// <summary>Reads a declared material outlet of a unit.</summary>
        /// <param name="unit">The unit's name.</param>
        /// <param name="port">The outlet port.</param>
        public MaterialStream Outlet(string unit, string port)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(unit);
            ArgumentException.ThrowIfNullOrWhiteSpace(port);

            if (!DeclaresOutlet(unit, port))
            {
                throw new SetSourceException(
                    _spec.Name, $"Set '{_spec.Name}' read outlet '{unit}.{port}', which it does not declare.");
            }

            return _outlet(unit, port);
        }

        /// <summary>Reads a declared energy outlet of a unit.</summary>
        /// <param name="unit">The unit's name.</param>
        /// <param name="port">The outlet port.</param>
        public EnergyStream EnergyOutlet(string unit, string port)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(unit);
            ArgumentException.ThrowIfNullOrWhiteSpace(port);

            // Shares DeclaresOutlet with Outlet, so one declared port allows both a material and
            // an energy read.
            if (!DeclaresOutlet(unit, port))
            {
                throw new SetSourceException(
                    _spec.Name, $"Set '{_spec.Name}' read outlet '{unit}.{port}', which it does not declare.");
            }

            return _energyOutlet(unit, port);
        }

        /// <summary>Reads a declared boundary feed of a unit.</summary>
        /// <param name="unit">The unit's name.</param>
        /// <param name="port">The feed port.</param>
        public MaterialStream Feed(string unit, string port)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(unit);
            ArgumentException.ThrowIfNullOrWhiteSpace(port);

            if (!DeclaresFeed(unit, port))
            {
                throw new SetSourceException(
                    _spec.Name, $"Set '{_spec.Name}' read feed '{unit}.{port}', which it does not declare.");
            }

            return _feed(unit, port);
        }

        private bool DeclaresStream(string edge)
        {
            // A linear scan on every read, matched ordinal and case-sensitive. Only StreamEdge
            // sources count, so a unit or port with the same name does not.
            foreach (SetSource source in _spec.Sources)
            {
                if (source is SetSource.StreamEdge stream
                    && string.Equals(stream.Edge, edge, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        private bool DeclaresUnit(string name)
        {
            foreach (SetSource source in _spec.Sources)
            {
                if (source is SetSource.UnitResult unit
                    && string.Equals(unit.Name, name, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        private bool DeclaresOutlet(string unit, string port)
        {
            foreach (SetSource source in _spec.Sources)
            {
                // Unit and port must match within one source. A unit declared for one port does
                // not open its other ports.
                if (source is SetSource.OutletPort outlet
                    && string.Equals(outlet.UnitName, unit, StringComparison.Ordinal)
                    && string.Equals(outlet.Port, port, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        private bool DeclaresFeed(string unit, string port)
        {
            foreach (SetSource source in _spec.Sources)
            {
                // Feeds are declared apart from outlets, so an OutletPort source with the same
                // unit and port does not allow a feed read.
                if (source is SetSource.BoundaryFeed feed
                    && string.Equals(feed.UnitName, unit, StringComparison.Ordinal)
                    && string.Equals(feed.Port, port, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
