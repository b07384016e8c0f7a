/*
 * A WPF user control for a single comparison condition. While the control is active, it keeps its
 * DataContext equal to its view model, fills the operator list and passes the left and right
 * operands to their own operand views. The operator selection is bound in both directions, and the
 * delete button is wired to the Remove command. All bindings are disposed when the control
 * deactivates.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Shared;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ComparisonConditionView.xaml
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public partial class ComparisonConditionView
    {
        public ComparisonConditionView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // Mirroring ViewModel into DataContext lets plain XAML bindings resolve against
                // the same object as the ReactiveUI bindings.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel,
                        viewModel => viewModel.Operators,
                        view => view.OperatorBox.ItemsSource)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel,
                        viewModel => viewModel.LeftOperand,
                        view => view.LeftOperand.ViewModel)
                    .DisposeWith(cleanUp);

                // While the left operand fails validation, the operator box and the right operand
                // are set to Hidden. Hidden still reserves their layout space, so the row keeps
                // its size.
                this.OneWayBind(ViewModel,
                        viewModel => viewModel.LeftOperand.ValidationResult.IsValid,
                        view => view.OperatorBox.Visibility,
                        (x => x ? Visibility.Visible : Visibility.Hidden))
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel,
                        viewModel => viewModel.LeftOperand.ValidationResult.IsValid,
                        view => view.RightOperand.Visibility,
                        (x => x ? Visibility.Visible : Visibility.Hidden))
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel,
                        viewModel => viewModel.RightOperand,
                        view => view.RightOperand.ViewModel)
                    .DisposeWith(cleanUp);

                // This is a two-way Bind, so picking an item in OperatorBox writes its
                // SelectedValue back to ConditionOperator.
                this.Bind(ViewModel,
                        viewModel => viewModel.ConditionOperator,
                        view => view.OperatorBox.SelectedValue)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel,
                        viewModel => viewModel.Remove,
                        view => view.DeleteButton)
                    .DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// The Anchor is half the left operand's new height, so a height of 40 gives an Anchor of
        /// 20.
        /// </summary>
        private void LeftOperand_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Size changes can arrive before a view model is assigned, so they are ignored until
            // one exists.
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.Anchor = e.NewSize.Height / 2;
        }
    }

    public abstract class ComparisonConditionViewBase : ReactiveUserControl<ComparisonConditionViewModel>
    {
    }
}
