/*
 * Shows one tag as a name/value pair. It switches between a read-only display panel and an
 * editable panel, driven by the view model's IsEditing flag. Pointer movement and focus change the
 * flags that decide which panel is visible. When IsAdding becomes true, keyboard focus goes to the
 * name box so typing can start at once. Every binding and subscription is created on activation
 * and disposed on deactivation through cleanUp.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public partial class RunbookTagView : ReactiveUserControl<RunbookTagViewModel>
    {
        public RunbookTagView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // WhereTrue drops false values, so this runs only when adding starts, not when it
                // ends; ObserveOn keeps the focus and caret changes on the UI thread.
                this.WhenAnyValue(x => x.ViewModel.IsAdding)
                    .WhereTrue()
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .Do(_ =>
                    {
                        Keyboard.Focus(EditNameTextBox);

                        // push carat to end of textbox
                        EditNameTextBox.CaretIndex = int.MaxValue;
                    })
                    .Subscribe()
                    .DisposeWith(cleanUp);

                // Setting DataContext lets bindings declared in the XAML resolve against the same
                // view model as the code bindings below.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.DiscardTag, v => v.DiscardButton)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameTextBlock.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Value, v => v.ValueTextBlock.Text)
                    .DisposeWith(cleanUp);

                // The two panel bindings use opposite conversions, so exactly one panel is
                // visible: IsEditing true shows EditPanel and collapses DisplayPanel.
                this.OneWayBind(ViewModel, vm => vm.IsEditing, v => v.DisplayPanel.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter())
                    .DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.IsEditing, v => v.EditPanel.Visibility, new BooleanToVisibilityTypeConverter())
                    .DisposeWith(cleanUp);

                // These are two-way, so typing in the edit boxes writes straight back to Name and
                // Value, which the display text blocks then show.
                this.Bind(ViewModel, vm => vm.Name, v => v.EditNameTextBox.Text)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.Value, v => v.EditValueTextBox.Text)
                    .DisposeWith(cleanUp);
            });
        } 

        private void EditNameTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Marking the tag selected keeps the edit panel open after the pointer leaves,
                // because the mouse-leave handler checks IsSelected.
                ViewModel.IsSelected = true;
            }
        }

        private void EditValueTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.IsSelected = true;
            }
        }

        private void RunbookTagView_OnGotFocus(object sender, RoutedEventArgs e)
        {
           
        }

        private void RunbookTagView_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.IsEditing = true;
            }
        }

        private void RunbookTagView_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel!=null)
            {
                // Editing stays on if any of the three flags holds. For example, a tag that is not
                // selected, has no errors and is not being added returns to the display panel when
                // the pointer leaves.
                ViewModel.IsEditing = ViewModel.IsSelected || ViewModel.HasErrors || ViewModel.IsAdding;
            }
        }
    }
}
