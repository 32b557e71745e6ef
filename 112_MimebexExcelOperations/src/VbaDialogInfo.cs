using System.Collections.Generic;
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>
/// One modal dialog that was observed while a VBA call was running.
/// <para>
/// A bare error number says little to an agent deciding what to do next. Capturing the dialog
/// itself (its title, its body text, the buttons it offered and the button that was clicked to
/// dismiss it) gives the agent something it can reason about and act on.
/// </para>
/// </summary>
public sealed record VbaDialogInfo(string Title, string Text, IReadOnlyList<string> Buttons, string ButtonClicked);
