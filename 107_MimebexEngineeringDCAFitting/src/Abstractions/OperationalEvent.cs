namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// Kind of a recorded well operation.
/// </summary>
public enum OperationalEventType
{
  /// <summary>The well was shut in.</summary>
  ShutIn,

  /// <summary>A workover was done.</summary>
  Workover,

  /// <summary>The choke was changed.</summary>
  ChokeChange,
}

/// <summary>
/// A well operation at a point in time, on the same time axis as the rates.
/// </summary>
/// <param name="Time">When the operation happened.</param>
/// <param name="Type">What kind of operation it was.</param>
public record OperationalEvent(double Time, OperationalEventType Type);
