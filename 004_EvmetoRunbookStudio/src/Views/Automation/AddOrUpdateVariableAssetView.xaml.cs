/*
 * A WPF dialog for adding or editing an automation variable, whose controls are tied to the view
 * model through ReactiveUI bindings set up when the window activates. Each binding is passed to
 * the activation handler so it is disposed when the window deactivates. A VariableId of 0 gives
 * the "New Variable" title and keeps the name and encryption controls editable. The data type
 * combo box works with display strings, which two static converters map to and from a Type. An
 * empty abstract window base for the webhook view model is also declared.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public partial class AddOrUpdateVariableAssetView : Window, IViewFor<AddOrUpdateAutomationVariableViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(AddOrUpdateAutomationVariableViewModel), typeof(AddOrUpdateVariableAssetView));

        public AddOrUpdateVariableAssetView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Copying the view model into DataContext lets plain XAML bindings resolve against
                // it as well.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.VariableId, v => v.Title, x => x == 0 ? "New Variable" : "Edit Variable"));

                d(this.BindValidation(ViewModel, vm => vm.VariableName, v => v.VariableName));
                d(this.BindValidation(ViewModel, vm => vm.Description, v => v.Description));

                d(this.Bind(ViewModel, vm => vm.VariableName, v => v.VariableName.Text));
                d(this.Bind(ViewModel, vm => vm.Description, v => v.Description.Text));
                d(this.Bind(ViewModel, vm => vm.IsEncrypted, v => v.IsEncrypted.IsChecked));
                // The combo box items are display strings, so TypeToString turns the view model's
                // Type into an item and StringToType turns the selection back.
                d(this.Bind(ViewModel, vm => vm.DataType, v => v.DataType.SelectedItem, TypeToString, StringToType));
                
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));

                // Once a variable has a nonzero id, its name and encryption flag become read-only
                // and only the description and data type can change.
                d(this.OneWayBind(ViewModel, vm => vm.VariableId, v => v.VariableName.IsEnabled, x => x == 0));
                d(this.OneWayBind(ViewModel, vm => vm.VariableId, v => v.IsEncrypted.IsEnabled, x => x == 0));

                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.Ok));
            });
        }

        object IViewFor.ViewModel
        {
            get => this.ViewModel;
            // Assigning any other object type throws InvalidCastException from the cast.
            set => this.ViewModel = (AddOrUpdateAutomationVariableViewModel)value;
        }

        public AddOrUpdateAutomationVariableViewModel ViewModel
        {
            get => (AddOrUpdateAutomationVariableViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// A null value or unknown text gives null, the same as "Not specified"; "Integer" always
        /// maps to long.
        /// </summary>
        private static Type? StringToType(object value)
        {
            return value?.ToString() switch
            {
                "Not specified" => null,
                "String" => typeof(string),
                "Boolean" => typeof(bool),
                "DateTime" => typeof(DateTime), 
                "Integer" => typeof(long),
                _ => null
            };
        }

        /// <summary>
        /// The round trip can change the type: any type passing IsNumericType shows as "Integer"
        /// and comes back as long, and any other unmatched type shows as "String" and comes back as
        /// string.
        /// </summary>
        private static object TypeToString(Type? type)
        {
            if (type == null)
            {
                return "Not specified";
            }

            if (type.IsNumericType())
            {
                return "Integer";
            }

            if (type == typeof(DateTime))
            {
                return "DateTime";
            }

            if (type == typeof(bool))
            {
                return "Boolean";
            }

            return "String";
        }
    }

    public abstract class AddOrUpdateWebhookViewModelBase : ReactiveWindow<AddOrUpdateWebhookViewModel>
    {
    }
}
