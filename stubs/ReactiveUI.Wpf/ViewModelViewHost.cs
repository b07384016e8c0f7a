// Stands in for ReactiveUI.WPF's ViewModelViewHost: shows the view that ReactiveUI's view locator
// finds for ViewModel, with the view model as the view's DataContext too, or DefaultContent while there
// is no view model or no view for it.
using System.Windows;
using System.Windows.Controls;

namespace ReactiveUI;

public class ViewModelViewHost : ContentControl, IViewFor
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnChanged));

    public static readonly DependencyProperty DefaultContentProperty =
        DependencyProperty.Register(nameof(DefaultContent), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnChanged));

    public object? ViewModel
    {
        get => GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    public object? DefaultContent
    {
        get => GetValue(DefaultContentProperty);
        set => SetValue(DefaultContentProperty, value);
    }

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ViewModelViewHost)d).ShowView();

    private void ShowView()
    {
        var viewModel = ViewModel;
        var view = viewModel is null ? null : ViewLocator.Current.ResolveView(viewModel);
        if (view is null)
        {
            Content = DefaultContent;
            return;
        }

        view.ViewModel = viewModel;
        if (view is FrameworkElement element)
            element.DataContext = viewModel;
        Content = view;
    }
}
