/*
 * Builds an Excel ribbon menu that inserts formula snippets at the active cell, grouped by
 * category. It extends the function-library ribbon factory. The category submenus come from
 * inherited Get...Menu methods. The two overrides here supply each snippet button and each
 * category heading. Clicking a button writes the snippet array of its function into the sheet and
 * logs the event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Office.Interop.Excel;
using Serilog;
using Mimebex.Logging;
using Mimebex.PO.ADX.Utilities;
using Mimebex.PO.Aspects;
using Mimebex.PO.Resources;
using AddinExpress.MSO;
using _Application = Microsoft.Office.Interop.Excel._Application;

namespace Mimebex.PO.ADX.Factories
{
    public class SnippetsContextMenuFactory : FunctionLibraryRibbonFactory
    {
        private readonly ILogger _logger;
        private readonly _Application _app;
        private readonly IContainer _container;

        public SnippetsContextMenuFactory(IContainer container, ILogger logger, _Application app,
            ExcelUDFRepository excelUDFRepository) : base(container, logger, app, excelUDFRepository)
        {
            _logger = logger.ForContext<SnippetsContextMenuFactory>();
            _app = app;
            _container = container;
        }

        public ADXRibbonMenu GetInsertSnippetMenu()
        {
            // The menu Id is built from a fresh GUID in "N" format (32 hex digits, no hyphens), so
            // every call yields a distinct control Id.
            var menu = new ADXRibbonMenu(_container)
            {
                Caption = "Insert Snippet",
                Id = "MNU_" + Guid.NewGuid().ToString("N"),
                Glyph = ContentUI.Snippet.ToBitmap(),
                Visible = true,
                Controls =
                {
                    GetWellFlowMenu(),
                    GetPipeFlowMenu(),
                    GetDeclineMenu(),
                    GetPtaMenu(),
                    GetPvtMenu(),
                    GetScalMenu(),
                    GetUtilitiesMenu(),
                }
            };

            return menu;
        }

        protected override ADXRibbonButton GetAdxRibbonButton(ExcelUDF udf)
        {
            var ribbonButton = new ADXRibbonButton(_container)
            {
                Caption = udf.UnicodeName,
                ScreenTip = udf.FormulaComplete(),
                SuperTip = udf.Description,
            };
            // Removing the hyphens gives the same 32-digit form as format "N". A new GUID per
            // button gives each created button its own Id, even when two are built for the same
            // function.
            ribbonButton.Id = "ADXRibbonButton_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
            ribbonButton.ImageTransparentColor = Color.Transparent;
            ribbonButton.Ribbons = ADXRibbons.Excel;
            ribbonButton.OnClick += (sender, control, pressed) =>
            {
                // The active cell is read at click time, not when the button is built. The column
                // passed is one to the right of it: with the active cell at C5, column number 4
                // goes to GetColumnName and row 5 is passed as is.
                string[,] snippetArray = udf.GetSnippetArray(ExcelUtils.GetColumnName(_app.ActiveCell.Column + 1), _app.ActiveCell.Row);
                ExcelUtils.InsertSnippet(_app, snippetArray);
                StructuralLoggingFramework.LogEvent(_logger, LogEvent.Snippet, udf.UnicodeName);
            };
            return ribbonButton;
        }

        protected override ADXRibbonCustomControl GetAdxRibbonMenuSeparator(string udfCategoryName)
        {
            // A category heading is a disabled button, so it shows the category name and separator
            // glyph but cannot be clicked.
            return new ADXRibbonButton(_container)
            {
                Caption = udfCategoryName,
                Id = "adxRibbonSeparatorText_" + Guid.NewGuid().ToString("N"),
                Ribbons = ADXRibbons.Excel,
                Enabled = false,
                Glyph = ContentUI.Separator.ToBitmap(),
            };
        }
    }
}
