using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Data source for the no-source choice, with a fixed empty model and default validation.
    /// </summary>
    public class NullDataSourceViewModel : DataSourceViewModelBase<NullDataSource>
    {
        public NullDataSourceViewModel(IMessageService messageService)
        : base(new NullDataSource(), messageService)
        {
        }
    }

    /// <summary>
    ///     Represents the special case where the user has selected a constant value (ie. going into a parameter or 
    ///     comparing data) but on the second combo, they've selected the option for no value.
    /// </summary>
    /// <remarks>
    ///     See also <see cref="EmptyStringConstantValueDataSourceViewModel"/> for when the user has selected empty
    ///     string.
    /// </remarks>
    public class NullConstantValueDataSourceViewModel : DataSourceViewModelBase<NullConstantValueDataSource>
    {
        public NullConstantValueDataSourceViewModel(IMessageService messageService)
            : base(new NullConstantValueDataSource(), messageService)
        {
        }
    }

    /// <summary>
    ///     Represents the special case where the user has selected a constant value (ie. going into a parameter or 
    ///     comparing data) but on the second combo, they've selected the option for empty string.
    /// </summary>
    public class EmptyStringConstantValueDataSourceViewModel : DataSourceViewModelBase<EmptyStringConstantValueDataSource>
    {
        public EmptyStringConstantValueDataSourceViewModel(IMessageService messageService)
            : base(new EmptyStringConstantValueDataSource(), messageService)
        {
        }
    }
}
