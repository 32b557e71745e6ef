namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Slug unit values of the Ansari model.
/// </summary>
public readonly record struct AnsariSlugUnit(
	double VTB,
	double HgLS,
	double HLLS,
	double VgLS,
	double HLTB,
	double VLTB,
	double VLLS,
	double Beta);
