// The files name the base measures (Pressure, Temperature, ...) from Mimebex.UnitsOfMeasure.Measures,
// a namespace the units library no longer has; the same classes stand in
// Mimebex.Engineering.Core.Measures (069), which these aliases name.
global using MeasureBase = Mimebex.Engineering.Core.Measures.MeasureBase;
global using DimensionlessBase = Mimebex.Engineering.Core.Measures.DimensionlessBase;
global using Pressure = Mimebex.Engineering.Core.Measures.Pressure;
global using Temperature = Mimebex.Engineering.Core.Measures.Temperature;
global using Viscosity = Mimebex.Engineering.Core.Measures.Viscosity;
global using Density = Mimebex.Engineering.Core.Measures.Density;

namespace Mimebex.UnitsOfMeasure.Measures { }
