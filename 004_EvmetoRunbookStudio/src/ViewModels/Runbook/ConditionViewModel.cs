/*
 * Base for the items of a condition group. It holds the model, the containing group, layout and
 * selection state, and a Remove command that does nothing itself: the group subscribes to it and
 * performs the removal. The root constructor leaves Group null and Remove always enabled. The
 * child constructor disables Remove only for the sole condition of the root group.
 */
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Shared.Models;
using EnsureThat;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public abstract class ConditionViewModel : ReactiveObject
    {
        private double _anchor;
        private bool _isLast;
        private bool _isSelected;
        private int _position;
        private ValidationResult _validationResult = new ValidationResult();

        protected ConditionViewModel(IGraphicalCondition condition)
        {
            Model = Ensure.Any.IsNotNull(condition);
            // Execution is a no-op; the containing group reacts to the command's output.
            Remove = ReactiveCommand.Create(() => { return; });
        }

        protected ConditionViewModel(IConditionGroupViewModel containingGroup, IGraphicalCondition condition)
        {
            Group = Ensure.Any.IsNotNull(containingGroup);
            Model = Ensure.Any.IsNotNull(condition);

            // Bar removal of first condition in root group
            var canRemove = this.WhenAnyValue(x => x.Position,
                                              x => x.IsLast,
                                              (position, isLast) => !(containingGroup.Depth == 1 && position == 0 && isLast));
            // Example: depth 1, Position 0, IsLast true gives false. Once a second condition is
            // added, the group sets IsLast to false on this item and the command becomes enabled.
            Remove = ReactiveCommand.Create(() => { return; }, canRemove);
        }

        public double Anchor
        {
            get => _anchor;
            set => this.RaiseAndSetIfChanged(ref _anchor, value);
        }

        public IConditionGroupViewModel Group { get; }

        public bool IsLast
        {
            get => _isLast;
            set => this.RaiseAndSetIfChanged(ref _isLast, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public IGraphicalCondition Model { get; }

        public int Position
        {
            get => _position;
            set => this.RaiseAndSetIfChanged(ref _position, value);
        }

        public ReactiveCommand<Unit, Unit> Remove { get; }

        public ValidationResult ValidationResult
        {
            get => _validationResult;
            // Written by the containing group's Validate.
            protected set => this.RaiseAndSetIfChanged(ref _validationResult, value);
        }
    }
}
