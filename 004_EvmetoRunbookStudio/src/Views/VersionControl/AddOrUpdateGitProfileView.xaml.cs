/*
 * Code-behind for a dialog that edits a Git profile's profile name, user name and email. It keeps
 * ViewModel and DataContext in step, runs SaveAndClose from the OK button and shows validation on
 * all three fields. Closing goes through the bound DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using Evmeto.RunbookStudio.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl;

public partial class AddOrUpdateGitProfileView : ReactiveWindow<AddOrUpdateGitProfileViewModel>
{
    public AddOrUpdateGitProfileView()
    {
        InitializeComponent();

        // Any DataContext that is not an AddOrUpdateGitProfileViewModel sets ViewModel to null.
        DataContextChanged += (s, e) => ViewModel = e.NewValue as AddOrUpdateGitProfileViewModel;

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            
            d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
            
            // The profile name can be typed only while Profile is null, so an existing profile
            // keeps its name.
            d(this.OneWayBind(ViewModel, vm => vm.Profile, v => v.ProfileNameField.IsEnabled, x => x is null));
            
            // ViewModel! assumes a view model is already set when the window activates.
            d(this.BindValidation(ViewModel!, v => v.ProfileNameField, "ProfileName"));
            d(this.BindValidation(ViewModel!, v => v.NameField, "Name"));
            d(this.BindValidation(ViewModel!, v => v.EmailField, "Email"));
            
            d(this.Bind(ViewModel, vm => vm.ProfileName, v => v.ProfileNameField.Text));
            d(this.Bind(ViewModel, vm => vm.Name, v => v.NameField.Text));
            d(this.Bind(ViewModel, vm => vm.Email, v => v.EmailField.Text));
            
            // Setting DialogResult on a WPF window shown as a dialog closes it.
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
        });
    }
}
