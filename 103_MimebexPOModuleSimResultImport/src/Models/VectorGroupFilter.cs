using CommunityToolkit.Mvvm.ComponentModel;

namespace Mimebex.PO.Module.SimResultImport.Models
{
    /// <summary>
    /// A vector-group filter checkbox row for the Details grid ("Vector Groups"). The
    /// <see cref="Key"/> names a simulation's vector group (see <c>SimulationVectorGroups</c>).
    /// </summary>
    public partial class VectorGroupFilter : ObservableObject
    {
        /// <summary>
        /// Assigning the backing field raises no PropertyChanged during construction and skips the
        /// generated change hooks.
        /// </summary>
        public VectorGroupFilter(string name, string key, bool isChecked)
        {
            Name = name;
            Key = key;
            _isChecked = isChecked;
        }

        /// <summary>Stable display name of the group.</summary>
        public string Name { get; }

        /// <summary>The simulation's vector group key.</summary>
        public string Key { get; }

        /// <summary>
        /// The toolkit generates IsChecked, which notifies the grid when the checkbox changes.
        /// </summary>
        [ObservableProperty]
        private bool _isChecked;
    }
}
