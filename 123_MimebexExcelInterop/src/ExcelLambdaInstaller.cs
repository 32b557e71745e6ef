/*
 * Lists, installs and removes LAMBDA defined names in the active Excel workbook through COM. Each
 * public async method queues its work with ExcelAsyncUtil.QueueAsMacro, so the COM calls run when
 * Excel can execute macro code. It then completes a TaskCompletionSource with the outcome.
 * Failures are logged and turned into a fallback value (an empty list, false or "Sheet"), so these
 * tasks do not fault. The internal methods fetch the Application from the accessor on every call,
 * walk Names collections, and release the Name and Names objects they enumerate or create in
 * finally blocks. Installing first deletes any entry with the same name and then adds the new one.
 */
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Naming;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Excel.Interop.Services;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;

using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using Excel = Microsoft.Office.Interop.Excel;
using Mimebex.Excel.WorkbookEngine;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace Mimebex.Excel.Interop
{
    /// <summary>
    /// ExcelDNA implementation of lambda installation.
    /// </summary>
    public class ExcelLambdaInstaller : ILambdaInstaller
    {
        private readonly ILogger<ExcelLambdaInstaller> _logger;
        /// <summary>
        /// Supplies the Excel Application. GetExcelApplication reads it afresh on each call and
        /// does not cache it.
        /// </summary>
        private readonly IExcelApplicationAccessor _accessor;

        public ExcelLambdaInstaller(
            ILogger<ExcelLambdaInstaller> logger,
            IExcelApplicationAccessor accessor)
        {
            _logger = logger;
            _accessor = accessor;
        }

        /// <summary>
        /// The returned task stays pending until Excel runs the queued macro. Any exception is
        /// logged and yields an empty list, so the task never faults.
        /// </summary>
        public Task<IReadOnlyList<InstalledLambda>> GetInstalledLambdasAsync()
        {
            var tcs = new TaskCompletionSource<IReadOnlyList<InstalledLambda>>();

            // QueueAsMacro defers the lambda until Excel can run macro code, so tcs.Task is
            // normally still incomplete when it is returned below.
            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                try
                {
                    var result = GetInstalledLambdasInternal();
                    tcs.TrySetResult(result);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error getting installed lambdas");
                    tcs.TrySetResult(new List<InstalledLambda>());
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Falls back to "Sheet" in three cases: there is no application, the active sheet is not a
        /// Worksheet (for example a chart sheet), or a COM call throws.
        /// </summary>
        public Task<string> GetActiveSheetNameAsync()
        {
            var tcs = new TaskCompletionSource<string>();

            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                try
                {
                    var app = GetExcelApplication();
                    if (app?.ActiveSheet is Worksheet ws)
                    {
                        var name = ws.Name;
                        // The name string is read before the worksheet RCW is released, because it
                        // cannot be read afterwards.
                        Marshal.ReleaseComObject(ws);
                        tcs.TrySetResult(name);
                    }
                    else
                    {
                        tcs.TrySetResult("Sheet");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Could not get active sheet name");
                    tcs.TrySetResult("Sheet");
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Runs on the caller's thread without queuing or exception handling, so the caller must
        /// already be in a context where Excel COM calls are allowed. Errors propagate here,
        /// whereas InstallAsync turns them into false.
        /// </summary>
        public bool Install(LambdaDefinition lambda, LambdaScope scope)
        {
            return InstallInternal(lambda, scope);
        }

        public Task<bool> InstallAsync(LambdaDefinition lambda, LambdaScope scope)
        {
            var tcs = new TaskCompletionSource<bool>();

            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                try
                {
                    var result = InstallInternal(lambda, scope);
                    tcs.TrySetResult(result);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error installing lambda '{Name}'", lambda.Name);
                    tcs.TrySetResult(false);
                }
            });

            return tcs.Task;
        }

        public Task<bool> RemoveAsync(string name)
        {
            var tcs = new TaskCompletionSource<bool>();

            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                try
                {
                    var result = RemoveInternal(name);
                    tcs.TrySetResult(result);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error removing lambda '{Name}'", name);
                    tcs.TrySetResult(false);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// The match ignores case. A failed lookup produces an empty list, so this method then
        /// reports false rather than throwing.
        /// </summary>
        public async Task<bool> IsInstalledAsync(string name)
        {
            var lambdas = await GetInstalledLambdasAsync().ConfigureAwait(false);
            return lambdas.Any(l => l.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        #region Internal Implementation

        /// <summary>
        /// Workbook.Names also contains sheet-scoped names, which is why GetScope inspects each
        /// entry's parent. Only entries that InstalledLambda.IsLambda accepts are kept. An
        /// exception partway through the loop is logged, and the entries collected so far are still
        /// returned.
        /// </summary>
        private IReadOnlyList<InstalledLambda> GetInstalledLambdasInternal()
        {
            var result = new List<InstalledLambda>();
            var app = GetExcelApplication();

            if (app?.ActiveWorkbook == null)
            {
                _logger.LogDebug("No active workbook");
                return result;
            }

            Names workbookNames = null;
            try
            {
                workbookNames = app.ActiveWorkbook.Names;
                foreach (Name name in workbookNames)
                {
                    try
                    {
                        // RefersTo holds the formula text, such as "=LAMBDA(x, x*2)". A null value
                        // becomes an empty string.
                        var formula = name.RefersTo?.ToString() ?? string.Empty;

                        var entry = new InstalledLambda
                        {
                            Name = name.Name,
                            Formula = formula,
                            Comment = name.Comment,
                            Scope = GetScope(name),
                        };

                        if (entry.IsLambda)
                        {
                            result.Add(entry);
                        }
                    }
                    finally
                    {
                        // Each Name RCW from the enumeration is released, whether or not it was
                        // added to the result.
                        Marshal.ReleaseComObject(name);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error reading installed lambdas");
            }
            finally
            {
                if (workbookNames != null)
                {
                    Marshal.ReleaseComObject(workbookNames);
                }
            }

            _logger.LogDebug("Found {Count} installed lambdas", result.Count);
            return result;
        }

        /// <summary>
        /// Requires an active workbook and returns false without one. ValidateComment runs before
        /// anything is changed, so if it throws, the workbook is left untouched.
        /// </summary>
        private bool InstallInternal(LambdaDefinition lambda, LambdaScope scope)
        {
            var app = GetExcelApplication();
            if (app?.ActiveWorkbook == null)
            {
                _logger.LogWarning("No active workbook to install lambda");
                return false;
            }

            ExcelDefinedName.ValidateComment(lambda.Name, lambda.Description);

            var formula = lambda.Formula;
            // Names.Add takes a formula beginning with "=". Input like "LAMBDA(x, x+1)" becomes
            // "=LAMBDA(x, x+1)", and a formula that already has a leading "=" is left as is.
            if (!formula.StartsWith("="))
            {
                formula = "=" + formula;
            }

            switch (scope)
            {
                case LambdaScope.Workbook:
                    return InstallToWorkbook(app, lambda.Name, formula, lambda.Description);

                case LambdaScope.Sheet:
                    // Targets whichever sheet is active at the moment this code runs, not when the
                    // request was made.
                    return InstallToSheet(app, lambda.Name, formula, lambda.Description, app.ActiveSheet);

                // Any other scope value installs nothing and returns false.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sheet-scoped names report Name as "Sheet1!Foo", so passing just "Foo" matches only a
        /// workbook-level name. The early return inside the loop still runs both finally blocks,
        /// which releases the matched Name and the collection.
        /// </summary>
        private bool RemoveInternal(string name)
        {
            var app = GetExcelApplication();
            if (app?.ActiveWorkbook == null)
            {
                _logger.LogWarning("No active workbook to remove lambda");
                return false;
            }

            Names names = null;
            try
            {
                names = app.ActiveWorkbook.Names;
                foreach (Name excelName in names)
                {
                    try
                    {
                        if (excelName.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        {
                            excelName.Delete();
                            _logger.LogInformation("Removed lambda '{Name}'", name);
                            return true;
                        }
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(excelName);
                    }
                }

                _logger.LogWarning("Lambda '{Name}' not found", name);
                return false;
            }
            finally
            {
                if (names != null)
                {
                    Marshal.ReleaseComObject(names);
                }
            }
        }

        /// <summary>
        /// Type.Missing fills the optional Names.Add parameters after Name and RefersTo, so Excel
        /// applies its defaults to them. The old entry is deleted first, so a replacement with an
        /// empty description ends up with no comment.
        /// </summary>
        private bool InstallToWorkbook(Application app, string name, string formula, string comment)
        {
            Names names = null;
            Name excelName = null;

            try
            {
                names = app.ActiveWorkbook.Names;
                RemoveIfExists(names, name);

                excelName = names.Add(
                    name,
                    formula,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing);

                // Set the comment
                if (!string.IsNullOrEmpty(comment))
                {
                    excelName.Comment = comment;
                }

                _logger.LogInformation("Installed lambda '{Name}' to workbook", name);
                return true;
            }
            finally
            {
                if (excelName != null) Marshal.ReleaseComObject(excelName);
                if (names != null) Marshal.ReleaseComObject(names);
            }
        }

        /// <summary>
        /// The sheet parameter is dynamic because ActiveSheet is typed as object. The name is added
        /// through the sheet's own Names collection, which makes it local to that sheet. This
        /// method does not release the sheet object.
        /// </summary>
        private bool InstallToSheet(Application app, string name, string formula, string comment, dynamic sheet)
        {
            Names names = null;
            Name excelName = null;

            try
            {
                names = sheet.Names;
                RemoveIfExists(names, name);

                excelName = names.Add(
                    name,
                    formula,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing);

                // Set the comment
                if (!string.IsNullOrEmpty(comment))
                {
                    excelName.Comment = comment;
                }

                // The cast keeps the argument statically typed. Extension methods such as
                // LogInformation cannot be called with dynamic arguments.
                _logger.LogInformation("Installed lambda '{Name}' to sheet '{Sheet}'", name, (string)sheet.Name);
                return true;
            }
            finally
            {
                if (excelName != null) Marshal.ReleaseComObject(excelName);
                if (names != null) Marshal.ReleaseComObject(names);
            }
        }

        /// <summary>
        /// Names.Item throws when the name is absent, and the empty catch absorbs that. Any other
        /// failure here, including a failed Delete, is also ignored, and the caller goes on to Add.
        /// </summary>
        private void RemoveIfExists(Names names, string name)
        {
            try
            {
                var existing = names.Item(name, Type.Missing, Type.Missing);
                if (existing != null)
                {
                    existing.Delete();
                    Marshal.ReleaseComObject(existing);
                    _logger.LogDebug("Removed existing name '{Name}'", name);
                }
            }
            catch
            {
                // Doesn't exist, that's fine
            }
        }

        /// <summary>
        /// A workbook-level name's Parent is the Workbook, which is released without being
        /// inspected. Both that case and any COM error yield "Workbook"; only a Worksheet parent
        /// yields a sheet name.
        /// </summary>
        private static string GetScope(Name name)
        {
            try
            {
                var parent = name.Parent;
                if (parent is Worksheet ws)
                {
                    var wsName = ws.Name;
                    Marshal.ReleaseComObject(ws);
                    return wsName;
                }
                else if (parent != null)
                {
                    Marshal.ReleaseComObject(parent);
                }
            }
            catch
            {
                // Parent not accessible
            }

            return "Workbook";
        }

        /// <summary>
        /// Reading the accessor on each call picks up a different Application if the accessor
        /// starts returning one.
        /// </summary>
        private Application GetExcelApplication() => _accessor.Application;
        #endregion
    }

}
