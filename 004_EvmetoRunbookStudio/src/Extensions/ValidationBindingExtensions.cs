using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.ViewModels;
using ReactiveUI;
using System.Linq.Expressions;
using System.Reactive.Disposables;

namespace Evmeto.RunbookStudio.Extensions;

/// <summary>
/// Extension methods to bind validation results to view elements
/// </summary>
public static class ValidationBindingExtensions
{
    /// <summary>
    /// Binds a view model's validation result to a property on the given control
    /// </summary>
    /// <param name="view"></param>
    /// <param name="viewModel">View model</param>
    /// <param name="vmProperty">Validation result property on the view model</param>
    /// <param name="viewProperty">Validation result property on the view</param>
    /// <param name="validationProperty">The view model property this validation binding applies to</param>
    /// <returns></returns>
    public static IReactiveBinding<TView, ValidationResult> BindValidation<TViewModel, TView>(
        this TView view,
        TViewModel viewModel,
        Expression<Func<TViewModel, ValidationResult>> vmProperty,
        Expression<Func<TView, ValidationResult>> viewProperty,
        string validationProperty)
        where TViewModel : class
        where TView : class, IViewFor
    {
        // Converts the view model's whole validation result into only the part for
        // validationProperty on every change; the binding is one-way, so the view never writes
        // back.
        return view.OneWayBind(
            viewModel,
            vmProperty,
            viewProperty,
            x => x.ForProperty(validationProperty));
    }

    /// <summary>
    /// Binds the validation result on a view model to a control on view
    /// </summary>
    /// <param name="view">The view</param>
    /// <param name="viewModel">The view's view model</param>
    /// <param name="propertyExpression">Property on the view model the control is bound to</param>
    /// <param name="controlExpression">The control on the view</param>
    /// <returns></returns>
    public static IReactiveBinding<TView, ValidationResult> BindValidation<TView, TViewModel, TProp, TControl>(
        this TView view,
        TViewModel viewModel,
        Expression<Func<TViewModel, TProp>> propertyExpression,
        Expression<Func<TView, TControl>> controlExpression)
        where TView : class, IViewFor
        where TViewModel : class, IHasValidationResult
        where TControl : class, IHasValidationResult
    {
        Ensure.Any.IsNotNull(propertyExpression, nameof(propertyExpression));
        Ensure.Any.IsNotNull(controlExpression, nameof(controlExpression));

        // The property path of the view model expression names the validation entries to keep,
        // e.g. vm => vm.Name keeps those for "Name".
        var propertyName = propertyExpression.Body.GetPropertyPath();

        var viewValidationResult = Expression.Property(controlExpression.Body, "ValidationResult");
        var viewParam = Expression.Parameter(typeof(TView));
        var viewValidationProperty = Expression.Lambda<Func<TView, ValidationResult>>(viewValidationResult, viewParam);

        // Always reads the view model's own ValidationResult, filtered to propertyName; the
        // returned binding must be disposed to stop updates.
        return view.OneWayBind(viewModel, vm => vm.ValidationResult, viewValidationProperty, x => x.ForProperty(propertyName));
    }

    /// <summary>
    /// Binds the validation result on a view model to a control on view
    /// </summary>
    /// <param name="view">The view</param>
    /// <param name="viewModel">The view's view model</param>
    /// <param name="controlExpression">The control on the view</param>
    /// <param name="validationProperty">Name of the validation property to extract the results from</param>
    /// <returns></returns>
    public static IReactiveBinding<TView, ValidationResult> BindValidation<TView, TControl>(
        this TView view,
        IHasValidationResult viewModel,
        Expression<Func<TView, TControl>> controlExpression,
        string validationProperty)
        where TView : class, IViewFor
        where TControl : class, IHasValidationResult
    {
        // A null control expression throws before any expression tree is built.
        Ensure.Any.IsNotNull(controlExpression);

        var viewValidationResult = Expression.Property(controlExpression.Body, "ValidationResult");
        var viewParam = Expression.Parameter(typeof(TView));
        var viewValidationProperty = Expression.Lambda<Func<TView, ValidationResult>>(viewValidationResult, viewParam);

        // Binds the view model's result filtered by the name given by the caller rather than one
        // taken from an expression.
        return view.OneWayBind(viewModel, vm => vm.ValidationResult, viewValidationProperty, x => x.ForProperty(validationProperty));
    }
}
