namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// One unit happening in a solved flowsheet. A unit that skip-check recognized as already
/// idempotent is recorded rather than being silently absent, so "this ran" and "this was already
/// consistent" stay distinguishable. The <see cref="Mimebex.Engineering.Process.UnitResult"/> is a
/// fact the unit produced — nothing is derived from it afterwards.
/// </summary>
public sealed class SolvedUnit
{
    /// <summary>
    /// Result is stored as given. Skipped marks a unit replayed from its memo, so it is never
    /// confused with a fresh run.
    /// </summary>
    internal SolvedUnit(string name, UnitResult result, bool skipped)
    {
        this.Name = name;
        this.Result = result;
        this.Skipped = skipped;
    }

    /// <summary>Gets the unit name that matches its topology node name.</summary>
    public string Name { get; }

    /// <summary>Gets the unit-produced result; it is never regenerated from connections.</summary>
    public UnitResult Result { get; }

    /// <summary>Gets a value indicating whether it was replayed without re-evaluation.</summary>
    public bool Skipped { get; }
}
