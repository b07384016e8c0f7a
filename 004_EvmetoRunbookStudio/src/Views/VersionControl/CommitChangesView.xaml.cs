/*
 * Wires the commit dialog to its view model when the window activates. The view model becomes the
 * DataContext, the add-profile and commit buttons run its commands, and profile, summary,
 * description, amend flag and dialog result are two-way bound, with validation shown on the
 * profile and summary boxes. The remaining summary characters are shown as text and coloured by
 * how many are left, and a detached-head warning follows the view model's flag. Every binding is
 * disposed through cleanUp when the window deactivates.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using FluentValidation.Results;

using Evmeto.Management.Common;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl;
public abstract class CommitChangesViewBase : ReactiveWindow<CommitChangesViewModel>;

/// <summary>
/// Interaction logic for CommitChangesView.xaml
/// </summary>
public partial class CommitChangesView : CommitChangesViewBase
{

    public CommitChangesView()
    {
        InitializeComponent();
        this.WhenActivated((CompositeDisposable cleanUp) =>
        {
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);

            this.BindCommand(ViewModel, vm => vm.AddProfile, v => v.AddProfileButton).DisposeWith(cleanUp);
            this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.CommitButton).DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.Profiles, v => v.ProfileBox.ItemsSource).DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.SummaryCharsRemaining, v => v.SummaryCharsRemaining.Text).DisposeWith(cleanUp);
            // The colour goes red at exactly 0, orange below 22 and green from 22 up, so 30 left
            // is green, 10 is orange and 0 is red.
            this.OneWayBind(ViewModel, vm => vm.SummaryCharsRemaining, v => v.SummaryCharsRemaining.Foreground,
                            x => x == 0 ? Brushes.Red : (x < 22 ? Brushes.Orange : Brushes.Green)).DisposeWith(cleanUp);
            // With no hint the converter is not inverted, so the warning is visible only while
            // IsDetachedHead is true.
            this.OneWayBind(ViewModel, vm => vm.IsDetachedHead, v => v.IsDetachedHeadWarning.Visibility,
                                        BooleanToVisibilityHint.None, new BooleanToVisibilityTypeConverter()).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.Profile, v => v.ProfileBox.SelectedItem).DisposeWith(cleanUp);
            this.BindValidation(ViewModel, v => v.ProfileBox, nameof(ViewModel.Profile)).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.Summary, v => v.SummaryBox.Text).DisposeWith(cleanUp);
            this.BindValidation(ViewModel, v => v.SummaryBox, nameof(ViewModel.Summary)).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionBox.Text).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.IsAmending, v => v.IsAmendingCheckBox.IsChecked).DisposeWith(cleanUp);
            // DialogResult is two-way bound, so the view model can set it to close a window shown
            // modally.
            this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);

        });
    }
}
