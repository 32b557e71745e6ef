/*
 * Shows registered dialogs as modal WPF windows. The name is looked up in the registry, the view
 * and view model are resolved from the service provider, and the view is hosted in a dialog
 * window. The window's Loaded, Closing and Closed events call the view model's OnDialogOpened,
 * CanCloseDialog and OnDialogClosed. The view model closes the window through its RequestClose
 * listener. The outcome reaches the caller's callback or task, and failures are passed on as a
 * DialogResult that wraps the exception instead of being thrown.
 */
using System.ComponentModel;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Mimebex.XllExpress.Extensibility.Dialogs;

namespace Mimebex.XllExpress.Dialogs
{
    public class DialogService : IDialogService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IDialogRegistry _dialogRegistry;

        public DialogService(IServiceProvider serviceProvider, IDialogRegistry dialogRegistry)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _dialogRegistry = dialogRegistry ?? throw new ArgumentNullException(nameof(dialogRegistry));
        }

        public void ShowDialog(string name, DialogCallback callback)
        {
            // Callers that pass no parameters get an empty DialogParameters, so OnDialogOpened
            // never receives null.
            ShowDialog(name, new DialogParameters(), callback);
        }

        public void ShowDialog(string name, IDialogParameters parameters, DialogCallback callback)
        {
            ArgumentNullException.ThrowIfNull(name);
            ArgumentNullException.ThrowIfNull(parameters);

            ShowDialogInternal(name, parameters, result =>
            {
                callback.InvokeAsync(result);
            });
        }

        public Task<IDialogResult> ShowDialogAsync(string name)
        {
            return ShowDialogAsync(name, new DialogParameters());
        }

        public Task<IDialogResult> ShowDialogAsync(string name, IDialogParameters parameters)
        {
            ArgumentNullException.ThrowIfNull(name);
            ArgumentNullException.ThrowIfNull(parameters);

            // Both branches run the modal window synchronously, so the task is normally already
            // complete when it is returned. TrySetResult ignores any later completion attempt.
            var tcs = new TaskCompletionSource<IDialogResult>();

            // WPF: Ensure UI thread
            if (Application.Current?.Dispatcher.CheckAccess() == false)
            {
                // Invoke blocks the calling thread until the dialog has closed, because the window
                // has to be created and shown on the dispatcher thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ShowDialogInternal(name, parameters, result => tcs.TrySetResult(result));
                });
            }
            else
            {
                // When Application.Current is null, the comparison above yields null rather than
                // false, so the dialog runs on the caller's own thread.
                ShowDialogInternal(name, parameters, result => tcs.TrySetResult(result));
            }

            return tcs.Task;
        }

        private void ShowDialogInternal(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            try
            {
                // Get the dialog registration
                if (!_dialogRegistry.TryGetDialog(name, out var viewType, out var viewModelType))
                {
                    // An unknown name creates no window and produces an error result right away.
                    callback(new DialogResult(new InvalidOperationException($"Dialog '{name}' is not registered.")));
                    return;
                }

                // Create view and viewModel via DI
                var view = _serviceProvider.GetRequiredService(viewType!);
                // GetRequiredService throws if either type is not registered in the container, and
                // the catch below turns that into an error result.
                var viewModel = _serviceProvider.GetRequiredService(viewModelType!);

                // Get IDialogAware if viewModel implements it
                var dialogAware = viewModel as IDialogAware;
                // This check covers IDialogRegistry implementations that do not enforce
                // IDialogAware at registration time.
                if (dialogAware == null)
                {
                    callback(new DialogResult(new InvalidOperationException($"ViewModel '{viewModelType!.Name}' does not implement IDialogAware.")));
                    return;
                }

                // Create the DialogWindow and configure it
                var dialogWindow = CreateDialogWindow();
                ConfigureDialogWindow(dialogWindow, view, viewModel);

                // Capture the dialog result when close is requested
                IDialogResult? dialogResult = null;
                // The listener stores the result both locally and on the window so the Closed
                // handler can read it. Close is sent to the dispatcher because a view model may
                // request closing from another thread.
                dialogAware.RequestClose = new DialogCloseListener(result =>
                {
                    dialogResult = result;
                    dialogWindow.Result = result;

                    // Close must happen on UI thread
                    if (Application.Current?.Dispatcher.CheckAccess() == false)
                    {
                        Application.Current.Dispatcher.Invoke(() => dialogWindow.Close());
                    }
                    else
                    {
                        dialogWindow.Close();
                    }
                });

                // Attach event handlers
                RoutedEventHandler loadedHandler = (s, e) => dialogAware.OnDialogOpened(parameters);
                // Cancelling here keeps the window open whenever the view model refuses, whether
                // the close came from RequestClose or from the window's own close button.
                CancelEventHandler closingHandler = (s, e) =>
                {
                    if (!dialogAware.CanCloseDialog())
                    {
                        e.Cancel = true;
                    }
                };
                // The handler is declared before it is assigned so that the lambda can unsubscribe
                // itself.
                EventHandler? closedHandler = null;
                closedHandler = (s, e) =>
                {
                    dialogWindow.Loaded -= loadedHandler;
                    dialogWindow.Closing -= closingHandler;
                    dialogWindow.Closed -= closedHandler;

                    dialogAware.OnDialogClosed();
                    // The fallback order is the listener's result, then any Result set on the
                    // window, then None. For example, closing through the title bar without
                    // RequestClose yields ButtonResult.None.
                    var result = dialogResult ?? dialogWindow.Result ?? new DialogResult(ButtonResult.None);
                    callback(result);
                };
                dialogWindow.Loaded += loadedHandler;
                dialogWindow.Closing += closingHandler;
                dialogWindow.Closed += closedHandler;

                // Set owner window
                SetOwnerWindow(dialogWindow);

                // Show the dialog (must be on UI thread)
                dialogWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                callback(new DialogResult(ex));
            }
        }

        /// <summary>
        /// A subclass can override this to return a different IDialogWindow implementation.
        /// </summary>
        protected virtual IDialogWindow CreateDialogWindow()
        {
            return new DialogWindow();
        }

        /// <summary>
        /// A view that is not a FrameworkElement gets no DataContext of its own and reaches the
        /// view model only through the window.
        /// </summary>
        protected virtual void ConfigureDialogWindow(IDialogWindow window, object view, object viewModel)
        {
            // Set DataContext for the view
            if (view is FrameworkElement fe)
            {
                fe.DataContext = viewModel;
            }

            window.Content = view;
            window.DataContext = viewModel;
        }

        protected virtual void SetOwnerWindow(IDialogWindow window)
        {
            if (window is Window wpfWindow)
            {
                // The owner becomes the first active application window. It is null when no window
                // is active or there is no Application, and a window that is not a WPF Window gets
                // no owner at all.
                wpfWindow.Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            }
        }
    }
}
