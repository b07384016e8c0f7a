/*
 * Shows a view model as a window. ReactiveUI's ViewLocator resolves its view, which is used as the
 * Window or wrapped in one, with an owner taken from the active or main window. The title is bound
 * to DisplayName when nothing else sets it. ShowDialog blocks until the window closes and returns
 * its DialogResult, while ShowWindow returns immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using EnsureThat;

using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.ViewModels;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Helpers;

public sealed class WindowManager : IWindowManager
{
    public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
    {
        EnsureArg.IsNotNull(rootModel);
        return CreateWindow(rootModel, isDialog: true).ShowDialog();
    }

    public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
    {
        EnsureArg.IsNotNull(rootModel);
        CreateWindow(rootModel, isDialog: false).Show();
    }

    public void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null) =>
        throw new NotImplementedException();

    private static Window CreateWindow(object viewModel, bool isDialog)
    {
        // A view model with no resolvable view throws here, before any window is created.
        var view = ViewLocator.Current.ResolveView(viewModel) ?? throw new RunbookStudioException($"Could not resolve view for view model {viewModel}.");
        view.ViewModel = viewModel;

        var window = EnsureWindow(view, isDialog);

        // Binds the title to DisplayName only when no title was set and none is bound, so titles
        // set in XAML are kept. The path resolves against the view model.
        if (viewModel is IHaveDisplayName &&
            string.IsNullOrEmpty(window.Title) &&
            !BindingHelper.HasBinding(window, Window.TitleProperty))
        {
            var binding = new Binding("DisplayName")
            {
                Source = viewModel,
                Mode = BindingMode.TwoWay,
            };

            window.SetBinding(Window.TitleProperty, binding);
        }

        return window;
    }

    /// <summary>
    /// A view that is already a Window keeps its own size and startup location and gets an owner
    /// only when shown as a dialog. Any other view is wrapped in a new window that is sized to its
    /// content and centred on the inferred owner, or on the screen when there is none.
    /// </summary>
    private static Window EnsureWindow(object view, bool isDialog)
    {
        if (view is Window window)
        {
            var owner = InferOwnerOf(window);
            if (owner != null && isDialog)
            {
                window.Owner = owner;
            }

            return window;
        }

        window = new Window
        {
            Content = view,
            SizeToContent = SizeToContent.WidthAndHeight,
        };

        var inferredOwner = InferOwnerOf(window);
        if (inferredOwner != null)
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Owner = inferredOwner;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        return window;
    }

    private static Window InferOwnerOf(Window window)
    {
        var application = Application.Current;

        if (application == null)
        {
            return null;
        }

        var owner = application.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);

        // When no window is active, MainWindow is used only if it has a presentation source,
        // because WPF refuses as owner a window that has never been shown.
        owner ??= System.Windows.PresentationSource.FromVisual(application.MainWindow) == null ? null : application.MainWindow;

        // A window cannot own itself, so the result is dropped when it is the window being shown.
        return owner == window ? null : owner;
    }
}
