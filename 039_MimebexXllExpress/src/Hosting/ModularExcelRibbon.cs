using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.Messaging;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using Microsoft.Extensions.Logging;
using Mimebex.Logging.Framework;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.XllExpress.Hosting;

/// <summary>
///   Excel-DNA ribbon base class that resolves its ribbon infrastructure through
///   <see cref="AddinContext.Current"/>.
///   It implements the ribbon lifecycle and callbacks; consuming ribbons derive from it and
///   supply <see cref="BuildBaseRibbon"/> and <see cref="RegisterProductImages"/> (and
///   <see cref="OnRibbonLoaded"/> if they need a post-load step), inheriting everything else.
/// </summary>
[ComVisible(true)]
public abstract class ModularExcelRibbon : ExcelRibbon
{
	private Microsoft.Office.Interop.Excel.Application? _excelApplication;

	/// <summary>
	///   Builds the base ribbon model for this product.
	/// </summary>
	protected abstract RibbonCustomUI BuildBaseRibbon();

	/// <summary>
	///   Registers the product's ribbon images.
	/// </summary>
	protected abstract void RegisterProductImages();

	/// <summary>
	///   Gets the logger for this ribbon class.
	///   Created in <see cref="OnLoad"/> through the addin context;
	///   <see langword="null"/> before that.
	/// </summary>
	protected ILogger? Logger { get; private set; }

	/// <summary>Gets the ribbon messenger from <see cref="AddinContext.Current"/>.</summary>
	protected IMessenger? Messenger => AddinContext.Current?.Messenger;

	/// <summary>Gets the ribbon metadata provider from <see cref="AddinContext.Current"/>.</summary>
	protected IRibbonItemMetadataProvider? MetadataProvider => AddinContext.Current?.MetadataProvider;

	#region Virtual Methods
	/// <summary>
	///   An optional hook for consuming ribbons that need to run work once the ribbon has
	///   loaded (for example post-load invalidation).
	/// </summary>
	protected virtual void OnRibbonLoaded()
	{
	}
	#endregion /Virtual Methods

	#region IExcelAddIn Implementation
	/// <inheritdoc/>
	public override string? GetCustomUI(string ribbonID)
	{
		// Start with the base ribbon and let the hosted builders populate it if they are present.
		var customUI = BuildBaseRibbon();

		// Without an addin context the base ribbon is returned unchanged, with no builder
		// contributions.
		var context = AddinContext.Current;

		if (context is not null)
		{
			// A builder that is not registered resolves to null and is skipped, so either builder
			// can be absent on its own.
			var ribbonBuilder = context.Services.GetService(typeof(RibbonBuilder)) as RibbonBuilder;
			var contextMenuBuilder = context.Services.GetService(typeof(ContextMenuBuilder)) as ContextMenuBuilder;

			ribbonBuilder?.ApplyTo(customUI);
			contextMenuBuilder?.ApplyTo(customUI);
		}

		return customUI.ToXmlString();
	}

	/// <inheritdoc/>
	public void OnLoad(IRibbonUI ribbonUI)
	{
		// Receive the ribbon UI handler and stash the instance into the addin context so
		// it can be accessed outside of this class's context.
		var context = AddinContext.Current;

		if (context is not null)
		{
			// Invalidation reads RibbonUI from the context when the queued work runs, so without a
			// context every later invalidation does nothing.
			context.RibbonUI = ribbonUI;
			context.Ribbon = this;
		}

		// Logger stays null when there is no context, and every later log call in this class is
		// skipped.
		Logger = context?.CreateLogger(GetType());

		// Hear Excel's selection, sheet and workbook events, which the handlers below pass on as
		// messages. Without Excel there is nothing to listen to.
		_excelApplication = ExcelDnaUtil.Application as Microsoft.Office.Interop.Excel.Application;
		if (_excelApplication is not null)
		{
			_excelApplication.SheetSelectionChange += OnSheetSelectionChange;
			_excelApplication.WorkbookActivate += OnWorkbookActivate;
			_excelApplication.SheetActivate += OnSheetActivate;
			_excelApplication.WorkbookBeforeClose += OnWorkbookBeforeClose;
		}

		// Register product-specific images.
		RegisterProductImages();

		// Subscribe to self-targeted invalidation messages now that Logger is available.
		SubscribeToInvalidationMessages();

		// Fire the committed-ribbon lifecycle event.
		Messenger?.Send(new RibbonOnLoadMessage(ribbonUI));

		// Runs after the invalidation subscriptions exist and after RibbonOnLoadMessage has been
		// sent, so an override can rely on both.
		OnRibbonLoaded();

		Logger?.RibbonLoaded();
	}

	/// <summary>
	///   Subscribes this ribbon to self-targeted invalidation messages on the <see cref="Messenger"/>.
	/// </summary>
	private void SubscribeToInvalidationMessages()
	{
		// Read once because the property looks up AddinContext.Current again on every access.
		var messenger = Messenger;

		if (messenger is null)
			return;

		// This ribbon is the recipient; registering the same recipient twice for one message type
		// throws in the toolkit messenger, so this must run once per instance.
		messenger.Register<RibbonInvalidateControlMessage>(this, (_, m) => InvalidateControl(m.ControlId));
		messenger.Register<RibbonInvalidateControlsMessage>(this, (_, m) =>
		{
			foreach (var id in m.ControlIds)
				InvalidateControl(id);
		});
		messenger.Register<RibbonInvalidateAllMessage>(this, (_, _) => InvalidateRibbon());

		Logger?.LogDebug("Subscribed to ribbon invalidation messages");
	}
	#endregion /IExcelAddIn Implementation

	#region IRibbon Implementation
	/// <inheritdoc/>
	public string? GetScreentip(IRibbonControl control)
	{
		// Every ribbon getter logs and returns a neutral default instead of throwing, so one bad
		// lookup cannot break the callback. Text getters fall back to an empty string.
		try
		{
			return MetadataProvider?.GetScreentip(control.Id) ?? string.Empty;
		}
		catch (Exception e)
		{
			Logger?.RibbonError(control.Id, e);
			return string.Empty;
		}
	}

	/// <inheritdoc/>
	public string? GetSupertip(IRibbonControl control)
	{
		try
		{
			return MetadataProvider?.GetSupertip(control.Id) ?? string.Empty;
		}
		catch (Exception e)
		{
			Logger?.RibbonError(control.Id, e);
			return string.Empty;
		}
	}

	/// <inheritdoc/>
	public string? GetLabel(IRibbonControl control)
	{
		try
		{
			return MetadataProvider?.GetLabel(control.Id) ?? string.Empty;
		}
		catch (Exception e)
		{
			Logger?.RibbonError(control.Id, e);
			return string.Empty;
		}
	}

	/// <inheritdoc/>
	public string? GetText(IRibbonControl control)
	{
		try
		{
			return MetadataProvider?.GetText(control.Id) ?? string.Empty;
		}
		catch (Exception e)
		{
			Logger?.RibbonError(control.Id, e);
			return string.Empty;
		}
	}

	/// <inheritdoc/>
	public bool GetVisible(IRibbonControl control)
	{
		try
		{
			// Controls stay visible when there is no provider or the lookup fails.
			return MetadataProvider?.GetVisible(control.Id, true) ?? true;
		}
		catch (Exception e)
		{
			Logger?.RibbonError(control.Id, e);
			return true;
		}
	}

	/// <inheritdoc/>
	public bool GetEnabled(IRibbonControl control)
	{
		try
		{
			// Controls stay enabled when there is no provider or the lookup fails.
			return MetadataProvider?.GetEnabled(control.Id, true) ?? true;
		}
		catch (Exception e)
		{
			Logger?.RibbonError(control.Id, e);
			return true;
		}
	}

	/// <inheritdoc/>
	public int GetItemCount(IRibbonControl control)
	{
		try
		{
			// Zero items is reported when there is no provider or the lookup fails.
			return MetadataProvider?.GetItemCount(control.Id) ?? 0;
		}
		catch (Exception e)
		{
			Logger?.RibbonError(control.Id, e);
			return 0;
		}
	}

	/// <inheritdoc/>
	public string? GetItemLabel(IRibbonControl control, int index)
	{
		try
		{
			return MetadataProvider?.GetItemLabel(control.Id, index) ?? string.Empty;
		}
		catch (Exception e)
		{
			Logger?.RibbonError(control.Id, e);
			return string.Empty;
		}
	}

	/// <inheritdoc/>
	public void OnAction(IRibbonControl control)
	{
		try
		{
			// The click is logged before the messenger check, so it appears in the log even when
			// the message cannot be sent.
			Logger?.ButtonClicked(control.Id);

			if (Messenger is null)
			{
				Logger?.LogWarning("OnAction: Messenger is null, cannot send message for {ControlId}",
					control.Id);

				return;
			}

			// The control's Tag travels with its Id so handlers can tell apart controls that share
			// an action.
			Messenger.Send(new RibbonOnActionMessage(control.Id, control.Tag));
		}
		catch (Exception e)
		{
			Logger?.RibbonError(control.Id, e);
		}
	}

	/// <inheritdoc/>
	public void OnChange(IRibbonControl control, string value)
	{
		try
		{
			// Unlike OnAction, a missing messenger drops the change without a warning.
			Messenger?.Send(new RibbonOnChangeMessage(control.Id, value));
		}
		catch (Exception e)
		{
			Logger?.RibbonError(control.Id, e);
		}
	}

	/// <summary>
	///   Resolves product image names against the product's registered ribbon images.
	///   Images only register once <see cref="OnLoad"/> has run; unregistered names fall back
	///   to the base implementation.
	/// </summary>
	public override object LoadImage(string imageName)
	{
		try
		{
			// A null from the provider falls back to the base loader. A failure returns a null
			// image rather than throwing.
			return MetadataProvider?.GetImage(imageName) ?? base.LoadImage(imageName)!;
		}
		catch (Exception e)
		{
			Logger?.RibbonError(imageName, e);
			return null!;
		}
	}
	#endregion /IRibbon Implementation

	#region Invalidation & Message Handlers
	/// <summary>
	///   Forces the ribbon to invalidate. <paramref name="invalidate"/> provides the
	///   <c>RibbonUI</c> invalidation overload to use.
	/// </summary>
	private void Invalidate(string what, Action<IRibbonUI> invalidate)
	{
		// Defer the UI invalidation so it never runs inline within whatever handler
		// triggered it and is always serialized onto Excel's main thread as an
		// Excel-DNA macro. See the QueueOnExcelThread seam note.
		QueueOnExcelThread(() =>
		{
			try
			{
				// RibbonUI is read when the queued macro runs, not when it is queued, so a request
				// made before OnLoad does nothing if OnLoad still has not run by then.
				var ribbonUI = AddinContext.Current?.RibbonUI;

				if (ribbonUI is not null)
					invalidate(ribbonUI);
			}
			catch (Exception e)
			{
				Logger?.RibbonError(what, e);
			}
		});
	}

	/// <summary>
	///   <para>
	///     Hands work off to Excel's main thread as an Excel-DNA macro, where the
	///     <c>RibbonUI</c> can safely be invalidated from. Excel DNA marshals the queued
	///     call onto the main thread and guarantees a valid macro context.
	///   </para>
	///   <para>
	///     This is an internal seam so the invalidation behavior can be unit tested by
	///     substituting an inline runner, since the real Excel call is thread-affine.
	///   </para>
	/// </summary>
	internal virtual void QueueOnExcelThread(Action work)
		=> ExcelAsyncUtil.QueueAsMacro(() => work());

	/// <summary>
	///   Invalidates the entire ribbon. Excel DNA calls this to regenerate the custom UI.
	/// </summary>
	public void InvalidateRibbon()
		=> Invalidate("RibbonInvalidate", ui => ui.Invalidate());

	/// <summary>
	///   Invalidates a single control (making Excel DNA call the IRibbon getXxx callbacks for it).
	/// </summary>
	public void InvalidateControl(string controlId)
		=> Invalidate(controlId, ui => ui.InvalidateControl(controlId));

	private void OnSheetSelectionChange(object sheet, Microsoft.Office.Interop.Excel.Range target)
	{
		try
		{
			Messenger?.Send(SelectionMessage.From(target));
		}
		catch (Exception e)
		{
			Logger?.ExcelEventError("SheetSelectionChange", e);
		}
	}

	private void OnWorkbookActivate(Microsoft.Office.Interop.Excel.Workbook wb)
	{
		try
		{
			Logger?.WorkbookActivated();

			// Send workbook activation message to dynamic ribbon providers
			Messenger?.Send(new ExcelWorkbookActivatedMessage(wb.Name));

			// The invalidation is only queued, so the ribbon refreshes after this handler returns
			// and after the message above has been handled.
			InvalidateRibbon();
		}
		catch (Exception e)
		{
			Logger?.ExcelEventError("WorkbookActivate", e);
		}
	}

	private void OnSheetActivate(object sheet)
	{
		// Declared outside the try so the finally block can release it even when a later step
		// throws.
		Microsoft.Office.Interop.Excel.Worksheet? worksheet = null;

		try
		{
			// Non-worksheet sheets give null here and send no message.
			worksheet = sheet as Microsoft.Office.Interop.Excel.Worksheet;

			if (worksheet is not null)
			{
				Logger?.SheetActivated();

				var sheetName = worksheet.Name;

				// Send sheet activation message to dynamic ribbon providers
				Messenger?.Send(new ExcelSheetActivatedMessage(sheetName));
			}

			// The ribbon is refreshed even for non-worksheet sheets.
			InvalidateRibbon();
		}
		catch (Exception e)
		{
			Logger?.ExcelEventError("SheetActivate", e);
		}
		finally
		{
			// Release the COM reference to the activated sheet.
			if (worksheet is not null)
				System.Runtime.InteropServices.Marshal.ReleaseComObject(worksheet);
		}
	}

	/// <summary>
	/// cancel is never set, so the close always proceeds; errors are only logged.
	/// </summary>
	private void OnWorkbookBeforeClose(Microsoft.Office.Interop.Excel.Workbook wb, ref bool cancel)
	{
		try
		{
			var workbookName = wb.Name;

			// Send workbook cleanup message to dynamic ribbon providers
			Messenger?.Send(new ExcelWorkbookBeforeCloseMessage(workbookName));
		}
		catch (Exception e)
		{
			// Don't cancel the close operation if there's an error
			Logger?.ExcelEventError("WorkbookBeforeClose", e);
		}
	}
	#endregion Invalidation & Message Handlers
}
