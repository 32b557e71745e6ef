/*
 * Holds seven string constants naming categories for grouping functions; each value equals its
 * constant's name.
 */
#region


#endregion

namespace Mimebex.PO.Addin.Functions
{
	public static class UdfCategories
	{
		public const string PVT = "PVT";
		public const string Decline = "Decline";
		public const string PipeFlow = "PipeFlow";
		public const string WellFlow = "WellFlow";
		public const string PTA = "PTA";
		public const string SCAL = "SCAL";
		public const string Utilities = "Utilities";
	}
}
