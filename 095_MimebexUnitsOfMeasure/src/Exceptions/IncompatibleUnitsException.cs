/*
 * Exception that carries only a caller-supplied message and adds no state.
 */
using System;

namespace Mimebex.UnitsOfMeasure.Exceptions;

public class IncompatibleUnitsException : Exception
{
    public IncompatibleUnitsException(string message) : base(message)
    {
    }
}
