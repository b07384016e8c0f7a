/*
 * A WPF user control for a group of conditions. While the control is active, it keeps its
 * DataContext equal to its view model, lists the child conditions and wires the add-condition and
 * add-group buttons to their commands. It paints its background with a brush chosen by nesting
 * depth and binds the group's logical operator in both directions to GroupTypeBox. Border resizes
 * report half the border's height to the view model as its Anchor.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Evmeto.RunbookStudio.Shared;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ConditionGroupView.xaml
    /// </summary>
    public partial class ConditionGroupView
    {
        public ConditionGroupView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel,
                        viewModel => viewModel.Conditions,
                        view => view.ConditionsList.ItemsSource)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel,
                        viewModel => viewModel.AddCondition,
                        view => view.AddConditionButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel,
                        viewModel => viewModel.AddGroup,
                        view => view.AddGroupButton)
                    .DisposeWith(cleanUp);

                // The resource key is built from Depth, so a depth of 2 looks up
                // "ConditionBackgroundBrush2". FindResource throws if no resource has that key.
                this.OneWayBind(ViewModel,
                        vm => vm.Depth,
                        v => v.Background,
                        x => (Brush) Application.Current.FindResource($"ConditionBackgroundBrush{x}"))
                    .DisposeWith(cleanUp);

                // Changes made in GroupTypeBox flow back into LogicalOperator, and changes to
                // LogicalOperator update the box.
                this.Bind(ViewModel,
                        viewModel => viewModel.LogicalOperator,
                        view => view.GroupTypeBox.GroupType)
                    .DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// The Anchor is half the border's new height, and nothing happens until a view model is
        /// set.
        /// </summary>
        private void Border_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.Anchor = e.NewSize.Height / 2;
        }
    }

    public abstract class ConditionGroupViewBase : ReactiveUserControl<ConditionGroupViewModel>
    {
    }
}
