// Stand-in for the Conditions package (Conditions.Condition and its validators), which no registry
// here serves; written from the project's calls. Requires checks a precondition and throws an
// ArgumentException (ArgumentOutOfRangeException for a bound, ArgumentNullException for a null);
// Ensures checks a postcondition and throws PostconditionException whatever the check.
namespace Conditions
{
    public static class Condition
    {
        public static ConditionValidator<T> Requires<T>(T value) => Requires(value, "value");

        public static ConditionValidator<T> Requires<T>(T value, string argumentName) =>
            new ConditionValidator<T>(value, argumentName, postcondition: false);

        public static ConditionValidator<T> Ensures<T>(T value) => Ensures(value, "value");

        public static ConditionValidator<T> Ensures<T>(T value, string argumentName) =>
            new ConditionValidator<T>(value, argumentName, postcondition: true);

        // The checks are extension methods of this class, so both `using Conditions;` and
        // `using static Conditions.Condition;` bring them in. CompareTo orders NaN below every
        // number, so a NaN value fails every lower bound; the upper bounds reject it outright.
        public static ConditionValidator<T> IsGreaterThan<T>(this ConditionValidator<T> validator, T minValue) where T : IComparable<T> =>
            validator.Check(validator.Value.CompareTo(minValue) > 0, $"be greater than {minValue}");

        public static ConditionValidator<T> IsGreaterOrEqual<T>(this ConditionValidator<T> validator, T minValue) where T : IComparable<T> =>
            validator.Check(validator.Value.CompareTo(minValue) >= 0, $"be greater or equal to {minValue}");

        public static ConditionValidator<T> IsLessThan<T>(this ConditionValidator<T> validator, T maxValue) where T : IComparable<T> =>
            validator.Check(validator.Value.CompareTo(maxValue) < 0 && !IsNaN(validator.Value), $"be less than {maxValue}");

        public static ConditionValidator<T> IsLessOrEqual<T>(this ConditionValidator<T> validator, T maxValue) where T : IComparable<T> =>
            validator.Check(validator.Value.CompareTo(maxValue) <= 0 && !IsNaN(validator.Value), $"be less or equal to {maxValue}");

        public static ConditionValidator<T> IsInRange<T>(this ConditionValidator<T> validator, T minValue, T maxValue) where T : IComparable<T> =>
            validator.Check(validator.Value.CompareTo(minValue) >= 0 && validator.Value.CompareTo(maxValue) <= 0,
                $"be in the range [{minValue}, {maxValue}]");

        public static ConditionValidator<double> IsNotNaN(this ConditionValidator<double> validator) =>
            validator.Check(!double.IsNaN(validator.Value), "not be NaN", ConditionKind.Argument);

        public static ConditionValidator<bool> IsTrue(this ConditionValidator<bool> validator) =>
            validator.Check(validator.Value, "be true", ConditionKind.Argument);

        public static ConditionValidator<T> IsOfType<T>(this ConditionValidator<T> validator, Type type) =>
            validator.Check(type.IsInstanceOfType(validator.Value), $"be of type {type}",
                validator.Value is null ? ConditionKind.Null : ConditionKind.Argument);

        private static bool IsNaN<T>(T value) => value is double d ? double.IsNaN(d) : value is float f && float.IsNaN(f);
    }

    /// <summary>The same entry points called on the value, with its name: x.Requires("x"), x.Ensures("result").</summary>
    public static class ValidatorExtensions
    {
        public static ConditionValidator<T> Requires<T>(this T value, string argumentName) => Condition.Requires(value, argumentName);

        public static ConditionValidator<T> Ensures<T>(this T value, string argumentName) => Condition.Ensures(value, argumentName);
    }

    internal enum ConditionKind { Argument, OutOfRange, Null }

    public class ConditionValidator<T>
    {
        internal readonly T Value;
        internal readonly string ArgumentName;
        private readonly bool _postcondition;

        internal ConditionValidator(T value, string argumentName, bool postcondition)
        {
            Value = value;
            ArgumentName = argumentName;
            _postcondition = postcondition;
        }

        internal ConditionValidator<T> Check(bool holds, string condition, ConditionKind kind = ConditionKind.OutOfRange)
        {
            if (holds) return this;
            var message = $"{ArgumentName} ({(Value is null ? "null" : Value.ToString())}) fails: must {condition}.";
            if (_postcondition) throw new PostconditionException(message);
            throw kind switch
            {
                ConditionKind.Null => new ArgumentNullException(ArgumentName, message),
                ConditionKind.OutOfRange => new ArgumentOutOfRangeException(ArgumentName, Value, message),
                _ => new ArgumentException(message, ArgumentName),
            };
        }
    }

    /// <summary>Thrown when an Ensures check fails: the code's own result broke its postcondition.</summary>
    public class PostconditionException : Exception
    {
        public PostconditionException(string message) : base(message) { }
    }
}
