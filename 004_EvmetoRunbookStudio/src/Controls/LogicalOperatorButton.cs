/*
 * Keeps a two-way bound LogicalOperator in GroupType and shows its name as the button's content.
 * Each click flips the value before the Click event is raised, so the bound source and Click
 * handlers already see the new operator.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Shows how a condition group joins its conditions; each click switches between And and Or.
    /// </summary>
    public class LogicalOperatorButton : Button
    {
        public static readonly DependencyProperty GroupTypeProperty =
            DependencyProperty.Register(nameof(GroupType),
                typeof(LogicalOperator),
                typeof(LogicalOperatorButton),
                new FrameworkPropertyMetadata(LogicalOperator.And,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((LogicalOperatorButton)d).Content = e.NewValue.ToString()));

        public LogicalOperatorButton()
        {
            // The default And raises no change callback, so the first caption has to be set here.
            Content = GroupType.ToString();
        }

        public LogicalOperator GroupType
        {
            get { return (LogicalOperator)GetValue(GroupTypeProperty); }
            set { SetValue(GroupTypeProperty, value); }
        }

        protected override void OnClick()
        {
            // Any value other than And, undefined ones included, turns into And.
            GroupType = GroupType == LogicalOperator.And ? LogicalOperator.Or : LogicalOperator.And;
            base.OnClick();
        }
    }
}
