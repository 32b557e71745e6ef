using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Mimebex.Excel.Core;
using Mimebex.XllExpress.Extensibility.Dialogs;

namespace Mimebex.XllExpress.Dialogs.Views;

/// <summary>
///   ViewModel for the validation errors dialog. Receives a <see cref="ValidationResult"/>
///   via dialog parameters and displays the errors in a grid.
/// </summary>
public sealed partial class ValidationErrorsDialogViewModel : ObservableObject, IDialogAware
{
	/// <summary>
	/// Starts empty so the grid has a valid source before the dialog opens.
	/// </summary>
	[ObservableProperty]
	private IReadOnlyList<ValidationErrorDisplayItem> _errors = [];

	[ObservableProperty]
	private bool _hasCellConflicts;

	[ObservableProperty]
	private bool _hasNameConflicts;

	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(InsertAnywayCommand))]
	private bool _canInsertAnyway;

	public string Title => "Validation Errors";

	public DialogCloseListener RequestClose { get; set; }

	public bool CanCloseDialog() => true;

	public void OnDialogOpened(IDialogParameters parameters)
	{
		// Without a result, the defaults stay: an empty grid and CanInsertAnyway false, so only
		// Cancel is available.
		if (parameters.TryGetValue<ValidationResult>("ValidationResult", out var result))
		{
			Errors = result.Errors
				.Select(e => new ValidationErrorDisplayItem(e))
				.ToList();

			HasCellConflicts = result.CellConflicts.Any();
			HasNameConflicts = result.NameConflicts.Any();
			// A result that blocks overwrite leaves Cancel as the only way out.
			CanInsertAnyway = !result.BlocksOverwrite;
		}
	}

	public void OnDialogClosed()
	{
	}

	[RelayCommand(CanExecute = nameof(CanInsertAnyway))]
	private void InsertAnyway()
	{
		// Guards direct calls that bypass the command's CanExecute check.
		if (!CanInsertAnyway)
			return;

		RequestClose.Invoke(ButtonResult.OK);
	}

	[RelayCommand]
	private void Cancel()
	{
		RequestClose.Invoke(ButtonResult.Cancel);
	}
}

/// <summary>
///   Display-friendly representation of a <see cref="ValidationError"/> for the grid.
/// </summary>
public sealed class ValidationErrorDisplayItem
{
	private readonly ValidationError _error;

	public ValidationErrorDisplayItem(ValidationError error)
	{
		_error = error;
	}

	/// <summary>
	/// Unrecognized types show "Unknown" with an empty location and empty values.
	/// </summary>
	public string TypeDisplay => _error.Type switch
	{
		ValidationErrorType.CellNotEmpty => "Cell Conflict",
		ValidationErrorType.NameExists => "Name Conflict",
		ValidationErrorType.SheetExists => "Sheet Conflict",
		_ => "Unknown"
	};

	/// <summary>
	/// Sheet conflicts are located by ConflictingName but never show a current or blueprint value.
	/// </summary>
	public string Location => _error.Type switch
	{
		ValidationErrorType.CellNotEmpty => _error.CellAddress ?? "",
		ValidationErrorType.NameExists => _error.ConflictingName ?? "",
		ValidationErrorType.SheetExists => _error.ConflictingName ?? "",
		_ => ""
	};

	/// <summary>
	///   Truncated display value for grid cell. Full value retrieved via <see cref="CurrentValueFull"/>.
	/// </summary>
	public string CurrentValueDisplay => TruncateValue(CurrentValueFull, 50);

	/// <summary>
	///   Full current value for copy-to-clipboard.
	/// </summary>
	public string CurrentValueFull => _error.Type switch
	{
		ValidationErrorType.CellNotEmpty => _error.CurrentValue ?? "",
		ValidationErrorType.NameExists => _error.ExistingFormula ?? "",
		_ => ""
	};

	/// <summary>
	///   Truncated display value for grid cell. Full value retrieved via <see cref="BlueprintValueFull"/>.
	/// </summary>
	public string BlueprintValueDisplay => TruncateValue(BlueprintValueFull, 50);

	/// <summary>
	///   Full blueprint value for copy-to-clipboard.
	/// </summary>
	public string BlueprintValueFull => _error.Type switch
	{
		ValidationErrorType.CellNotEmpty => _error.BlueprintValue ?? "",
		ValidationErrorType.NameExists => _error.BlueprintFormula ?? "",
		_ => ""
	};

	/// <summary>
	/// Longer values keep maxLength - 3 characters plus "...". For example, with 50, a 60-character
	/// value becomes 47 characters plus "...". maxLength must be at least 3.
	/// </summary>
	private static string TruncateValue(string? value, int maxLength)
	{
		// Null and empty both display as an empty string.
		if (string.IsNullOrEmpty(value))
			return "";

		if (value.Length > maxLength)
			return value[..(maxLength - 3)] + "...";

		return value;
	}
}
