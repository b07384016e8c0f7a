/*
 * Code-behind for choosing the activity whose output feeds a data source. The view model follows
 * DataContext through a dependency property. On activation, the activity combo box lists the view
 * model's activities and two-way binds the selection. It also shows validation for the field named
 * by nameof(ActivityName) and hosts the output path designer as content.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class ActivityOutputDataSourceView : IViewFor<ActivityOutputDataSourceViewModel>
{
    public ActivityOutputDataSourceView()
    {
        InitializeComponent();

        // A DataContext of any other type sets ViewModel to null.
        DataContextChanged += (sender, e) => ViewModel = e.NewValue as ActivityOutputDataSourceViewModel;

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext));

            d(this.BindValidation(ViewModel,
                v => v.ActivityName, nameof(ActivityName)));

            d(this.OneWayBind(ViewModel, vm => vm.Activities,
                v => v.ActivityName.ItemsSource));

            d(this.Bind(ViewModel, vm => vm.SelectedActivity,
                v => v.ActivityName.SelectedItem));

            d(this.OneWayBind(ViewModel, vm => vm.OutputPathDesigner,
                v => v.OutputPathDesigner.Content));
        });
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        // The cast throws for a value that is not this view model type.
        set => ViewModel = (ActivityOutputDataSourceViewModel) value;
    }

    public ActivityOutputDataSourceViewModel ViewModel
    {
        get => (ActivityOutputDataSourceViewModel) GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(ActivityOutputDataSourceViewModel), typeof(ActivityOutputDataSourceView));
}
