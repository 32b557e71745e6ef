namespace Mimebex.Engineering.AL.ESP
{
    /// <summary>
    /// Input for Variable Speed Drive (VSD) ESP analysis.
    /// A VSD varies motor frequency to change pump speed, enabling wider
    /// operating envelopes than fixed-speed pumps. The head capacity scales
    /// with the affinity laws: H ∝ N², Q ∝ N, P ∝ N³.
    /// </summary>
    public sealed record VsdInput
    {
        /// <summary>
        /// Flow rates from the test curve (bbl/day at specific gravity 1.0).
        /// </summary>
        public double[] CurveFlowRates { get; init; } = [];

        /// <summary>
        /// Heads from the test curve (ft per stage at specific gravity 1.0).
        /// </summary>
        public double[] CurveHeads { get; init; } = [];

        /// <summary>
        /// Efficiencies from the test curve (fraction).
        /// </summary>
        public double[] CurveEfficiencies { get; init; } = [];

        /// <summary>
        /// System flow rates for pump performance analysis (bbl/day at SG 1.0).
        /// </summary>
        public double[] SystemFlowRates { get; init; } = [];

        /// <summary>
        /// System total dynamic heads for pump performance analysis (ft at SG 1.0).
        /// </summary>
        public double[] SystemHeads { get; init; } = [];

        /// <summary>
        /// Number of pump stages.
        /// </summary>
        public int NumberOfStages { get; init; }

        /// <summary>
        /// Operating specific gravity of the fluid handled.
        /// </summary>
        public double SpecificGravity { get; init; }

        /// <summary>
        /// Reference frequency at which the pump curve was tested (Hz).
        /// </summary>
        public double ReferenceFrequency { get; init; }

        /// <summary>
        /// Minimum operating frequency for the VSD (Hz).
        /// Typically 20-35 Hz (depends on motor winding temperature).
        /// </summary>
        public double MinimumFrequency { get; init; }

        /// <summary>
        /// Maximum operating frequency for the VSD (Hz).
        /// Typically 60-70 Hz (limited by motor and surface equipment).
        /// </summary>
        public double MaximumFrequency { get; init; }

        /// <summary>
        /// Motor rated power at reference frequency (horsepower).
        /// </summary>
        public double MotorRatedPower { get; init; }

        /// <summary>
        /// Maximum load as a fraction of motor rating (0.0 - 1.0).
        /// </summary>
        public double MaximumLoadFraction { get; init; } = 1.0;

        /// <summary>
        /// Frequency step for sweep search (Hz).
        /// </summary>
        public double FrequencyStep { get; init; } = 1.0;
    }

    /// <summary>
    /// Results from Variable Speed Drive (VSD) ESP operating point analysis.
    /// </summary>
    public sealed record VsdResult
    {
        /// <summary>
        /// Operating frequency (Hz).
        /// </summary>
        public double Frequency { get; init; }

        /// <summary>
        /// Flow rate at the operating point (bbl/day).
        /// </summary>
        public double FlowRate { get; init; }

        /// <summary>
        /// Head per stage at operating point (ft).
        /// </summary>
        public double HeadPerStage { get; init; }

        /// <summary>
        /// Total dynamic head at operating point (ft).
        /// </summary>
        public double TotalHead { get; init; }

        /// <summary>
        /// Pump efficiency at operating point (fraction).
        /// </summary>
        public double Efficiency { get; init; }

        /// <summary>
        /// Brake horsepower (hp).
        /// </summary>
        public double BrakeHorsepower { get; init; }

        /// <summary>
        /// Load fraction (fraction of motor rating).
        /// </summary>
        public double LoadFraction { get; init; }

        /// <summary>
        /// Number of stages.
        /// </summary>
        public int NumberOfStages { get; init; }
    }
}
