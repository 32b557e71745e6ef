/*
 * Builds the Excel ribbon group holding a Samples button, a Toolbox menu, a Check for Updates
 * button and a Settings button. Each control's click handler is attached when the control is
 * built, and the handlers log a button event through StructuralLoggingFramework. The result-file
 * import reads the shared Excel application reference at click time. It writes each chosen file
 * into a new worksheet, and the same reference is passed to the file generator's view model.
 * Samples, updates and settings open a folder, a web address and a modal dialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Excel;
using Serilog;
using Mimebex.Logging;
using Mimebex.PO.Common.ViewModels;
using Mimebex.PO.Common.Views;
using Mimebex.PO.FileReaders.Eclipse;
using Mimebex.PO.Resources;
using _Application = Microsoft.Office.Interop.Excel._Application;
using ContentUI = Mimebex.PO.Resources.ContentUI;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;

namespace Mimebex.PO.ADX.Factories
{
    public class VelneBexGroupFactory
    {
        private readonly ILogger _logger;
        private readonly IContainer _container;
        private readonly _Application _app;

        public VelneBexGroupFactory(IContainer container, ILogger logger, _Application app)
        {
            _container = container;
            _logger = logger.ForContext<VelneBexGroupFactory>();
            _app = app;
        }

        public ADXRibbonGroup GetVelneBexGroup()
        {
            return new ADXRibbonGroup(_container)
            {
                Caption = "VelneBex",
                Id = "adxRibbonGroup_VelneBex",
                ImageTransparentColor = Color.Transparent,
                Ribbons = ADXRibbons.Excel,
                Controls =
                {
                    GetSampleButton(),
                    ToolboxMenu(),
                    CheckForUpdatesButton(),
                    SettingsButton()
                }
            };
        }

        private ADXRibbonButton GetSampleButton()
        {
            var addinControl =
                new ADXRibbonButton(_container)
                {
                    Caption = "Samples",
                    Id = "GetSampleButton",
                    Glyph = ContentUI.samples,
                    ImageTransparentColor = Color.Transparent,
                    Ribbons = ADXRibbons.Excel,
                    Size = ADXRibbonXControlSize.RibbonXControlSizeLarge
                };

            addinControl.OnClick += (s, c, p) =>
            {
                StructuralLoggingFramework.LogEvent(_logger, LogEvent.Button, "Samples");
                string packageTypeDirectory = Path.GetDirectoryName(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Uri.LocalPath);
                string samplesFolder = Path.Combine(packageTypeDirectory, "Samples");

                // A missing folder is reported in a message box instead of opening Explorer on a
                // path that does not exist.
                if (Directory.Exists(samplesFolder))
                {
                    Process.Start("explorer.exe", samplesFolder); 
                }
                else
                {
                    System.Windows.MessageBox.Show("There is no Samples folder", "Samples");
                }
            };

            return addinControl;
        }

        private ADXRibbonButton CheckForUpdatesButton()
        {
            var addinControl =
                new ADXRibbonButton(_container)
                {
                    Caption = "Check for Updates",
                    Id = "CheckForUpdatesButton",
                    Glyph = ContentUI.Updates,
                    ImageTransparentColor = Color.Transparent,
                    Ribbons = ADXRibbons.Excel,
                    Size = ADXRibbonXControlSize.RibbonXControlSizeLarge
                };

            addinControl.OnClick += (s, c, p) =>
            {
                Process.Start("https://product.example//update?v=" + Mimebex.PO.Version.Product.Version.ToString(3));
                StructuralLoggingFramework.LogEvent(_logger, LogEvent.Button, "CheckForUpdates");
            };

            return addinControl;
        }
        private ADXRibbonButton SettingsButton()
        {
            var settingsButton = new ADXRibbonButton(_container)
            {
                Caption = "Settings",
                Id = "SettingsButton",
                Glyph = ContentUI.settings4,
                ImageTransparentColor = Color.Transparent,
                KeyTip = "S",
                Ribbons = ADXRibbons.Excel,
                Size = ADXRibbonXControlSize.RibbonXControlSizeLarge
            };

            settingsButton.OnClick += SettingsButton_OnClick;
            return settingsButton;
        }

        /// <summary>
        /// Settings open as a modal dialog, and the event is logged only after the dialog closes
        /// without throwing. Any exception is logged instead of escaping the ribbon callback.
        /// </summary>
        private void SettingsButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                var view = new SettingsView();
                view.ShowDialog();
                StructuralLoggingFramework.LogEvent(_logger, LogEvent.Button, "Settings");
            }
            catch (Exception err)
            {
                _logger.Error(err, nameof(SettingsButton_OnClick));
            }
        }

        private ADXRibbonMenu ToolboxMenu()
        {
            // The menu and its buttons carry fixed Ids, which stay the same each time the group is
            // built.
            var toolboxMenu = new ADXRibbonMenu(_container)
            {
                Id = "adxRibbonMenu_B7E0AB9F67024CD6A448A9B32591B309",
                Caption = "Toolbox",
                Dynamic = true,
                Glyph = ContentUI.toolbox,
                ImageTransparentColor = Color.Transparent,
                Ribbons = ADXRibbons.Excel,
                Size = ADXRibbonXControlSize.RibbonXControlSizeLarge,
            };

            var eclipseImportButton = new ADXRibbonButton(_container)
            {
                Id = "adxRibbonButton_FD99E3C2C6734B83BF65148B518776C6",
                Caption = "Import Eclipse Results...",
                ScreenTip = "Import Eclipse Results",
                SuperTip = "Import Eclipse results directly into Excel. Supports multiple files selection.",
                Ribbons = ADXRibbons.Excel,
            };
            eclipseImportButton.OnClick += EclipseImportButton_OnClick;
            toolboxMenu.Controls.Add(eclipseImportButton);

            var fileGeneratorButton = new ADXRibbonButton(_container)
            {
                Id = "adxRibbonButton_RefEdit",
                Caption = "File Generator...",
                ScreenTip = "File Generator",
                SuperTip = "Generate text files based on template with placeholders/tokens and parameters.",
                Ribbons = ADXRibbons.Excel,
            };
            fileGeneratorButton.OnClick += FileGeneratorButton_OnClick;
            toolboxMenu.Controls.Add(fileGeneratorButton);
            return toolboxMenu;
        }

        /// <summary>
        /// Lets the user pick one or more .SMSPEC or .FSMSPEC files and imports each into its own
        /// new worksheet of the active workbook.
        /// </summary>
        private void EclipseImportButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            StructuralLoggingFramework.LogEvent(_logger, LogEvent.Button, nameof(EclipseImportButton_OnClick));

            var openFileDialog = new OpenFileDialog()
            {
                Filter = "Eclipse Results|*.SMSPEC; *.FSMSPEC",
                Multiselect = true,
            };
            // Cancelling the dialog returns before any application setting is touched.
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // Screen updating, events and calculation mode are saved, then turned off so the bulk
            // writes don't redraw, fire workbook events or recalculate. The finally block restores
            // the saved values even if the loop throws.
            bool screenUpdating = _app.ScreenUpdating;
            bool enableEvents = _app.EnableEvents;
            XlCalculation calculation = _app.Calculation;
            _app.ScreenUpdating = false;
            _app.EnableEvents = false;
            _app.Calculation = XlCalculation.xlCalculationManual;

            try
            {
                foreach (string filename in openFileDialog.FileNames)
                {
                    // Each file has its own try, so a file that fails to read or write is logged
                    // and the loop moves on to the next one.
                    try
                    {
                        var reader = new EclipseDataVectorReader(filename);
                        var vectors = reader.ReadVectors();
                        string spreadsheetName = Path.GetFileNameWithoutExtension(filename);
                        // Sheet names are re-read for every file, so sheets added earlier in this
                        // loop count as taken.
                        var sheets = _app.ActiveWorkbook.Worksheets.Cast<Worksheet>().Select(wsh => wsh.Name).ToList();
                        // A name that fails IsValidSpreadsheetName falls back to SimResult. A
                        // taken name gets a suffix starting at _2: if CASE1 and CASE1_2 exist, the
                        // loop tries CASE1_2 and settles on CASE1_3.
                        string baseName = IsValidSpreadsheetName(spreadsheetName) ? spreadsheetName : "SimResult";
                        string sheetName = baseName;
                        int increment = 1;
                        while (sheets.Contains(sheetName))
                        {
                            increment++;
                            sheetName = $"{baseName}_{increment}";
                        }
                        var sheet = (Worksheet)_app.ActiveWorkbook.Worksheets.Add();
                        sheet.Name = sheetName;
                        object[,] table = EclipseDataVectorReader.GetTable(vectors);
                        // The target range starts at A1 and spans the table's dimensions, so a
                        // 100-by-5 table fills A1:E100 in a single Value assignment.
                        Range range = sheet.Range[sheet.Cells[1, 1], sheet.Cells[table.GetLength(0), table.GetLength(1)]];
                        range.Value = table;
                        // Releasing the range and sheet COM wrappers drops the add-in's references
                        // to them at once instead of waiting for garbage collection.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet); 
                    }
                    catch (Exception err)
                    {
                        _logger.Error(err, nameof(EclipseImportButton_OnClick));
                    }
                }
            }
            finally
            {
                _app.ScreenUpdating = screenUpdating;
                _app.EnableEvents = enableEvents;
                _app.Calculation = calculation;
            }
        }

        public static bool IsValidSpreadsheetName(string name)
        {
            const int maxLength = 28;
            var invalidCharacters = ":\\/?*[]".ToCharArray();

            // Null or empty names, names over 28 characters, and names containing any of : \ / ? *
            // [ ] are rejected. For example WELL:A fails, and the import then uses SimResult.
            if (string.IsNullOrEmpty(name))
                return false;

            if (name.Length > maxLength)
                return false;
            
            if (name.ToCharArray().Intersect(invalidCharacters).Any())
                return false;
            
            return true;
        }
        
        private void FileGeneratorButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            StructuralLoggingFramework.LogEvent(_logger, LogEvent.Button, "FileGenerator");
            // Show opens the window without blocking, so Excel stays usable while it is open. Its
            // view model receives the Excel application.
            var window = new FileGeneratorView() { DataContext = new FileGeneratorViewModel(_app) };
            window.Show();
        }
    }
}
