/*
 * Exception subclass whose only behavior is passing its message to the base.
 */
namespace Mimebex.UnitsOfMeasure.Exceptions;

using System;

public class InvalidUnitException : Exception
{
    public InvalidUnitException(string message) : base(message)
    {
    }
}
