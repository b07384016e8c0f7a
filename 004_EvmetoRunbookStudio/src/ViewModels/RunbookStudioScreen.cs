/*
 * Gives a screen view model an activation lifecycle. Activate runs OnInitialize only the first
 * time, then sets IsActive and calls OnActivate before raising Activated. Deactivate raises
 * AttemptingDeactivation, clears IsActive, calls OnDeactivate and then raises Deactivated.
 * Subclasses hook into these steps by overriding OnInitialize, OnActivate and OnDeactivate.
 * CanClose always answers true and TryClose does nothing.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Evmeto.RunbookStudio.ViewModels
{
    public abstract class RunbookStudioScreen : ViewModelBase,
    IRunbookStudioScreen
    {
        private string _displayName;
        private bool _isActive;
        private bool _isInitialized;

        /// <summary>
        /// Each event starts with an empty handler, so Activate and Deactivate can raise it without
        /// a null check even when nothing is subscribed.
        /// </summary>
        [SuppressMessage("Design", "CA1003:Use generic event handler instances", Justification = "Used by Caliburn.Micro")]
        public event EventHandler<ActivationEventArgs> Activated = (a, b) => { };

        [SuppressMessage("Design", "CA1003:Use generic event handler instances", Justification = "Used by Caliburn.Micro")]
        public event EventHandler<DeactivationEventArgs> AttemptingDeactivation = (a, b) => { };

        [SuppressMessage("Design", "CA1003:Use generic event handler instances", Justification = "Used by Caliburn.Micro")]
        public event EventHandler<DeactivationEventArgs> Deactivated = (a, b) => { };

        protected RunbookStudioScreen(IMessageService messageService, string? displayName = null)
            : base(messageService)
        {
            // With no name passed, the runtime type's full name is used, such as the
            // namespace-qualified name of SplashScreenViewModel.
            _displayName = displayName ?? GetType().FullName;
        }

        [NoChangeTracking]
        public virtual bool IsInitialized
        {
            get => _isInitialized;
            // The setter is private, so only Activate can change this flag, and it never goes back
            // to false.
            private set => this.RaiseAndSetIfChanged(ref _isInitialized, value);
        }

        public void Activate()
        {
            // A second Activate call while the screen is active returns here, so OnActivate and
            // Activated run once for each activation.
            if (IsActive)
            {
                return;
            }

            // This stays false unless this call does the first-time setup, so WasInitialized is
            // true only on the first activation.
            var initialized = false;

            if (!IsInitialized)
            {
                // The flag is set before OnInitialize runs, so an override that calls Activate
                // again will not initialize twice.
                IsInitialized = initialized = true;
                OnInitialize();
            }

            // IsActive is set before OnActivate runs, so overrides already see the screen as
            // active.
            IsActive = true;
            OnActivate();

            Activated(this, new ActivationEventArgs
            {
                WasInitialized = initialized
            });
        }

        [NoChangeTracking]
        public virtual bool IsActive
        {
            get => _isActive;
            private set => this.RaiseAndSetIfChanged(ref _isActive, value);
        }

        public virtual void TryClose(bool? dialogResult = null)
        {
            // no op
        }

        public void Deactivate(bool close)
        {
            // This runs when the screen is active, or when an initialized but inactive screen is
            // closed. For example, IsActive false, IsInitialized true and close true still raises
            // both events. Deactivating without closing while inactive does nothing.
            if (IsActive || (IsInitialized && close))
            {
                AttemptingDeactivation(this, new DeactivationEventArgs
                {
                    WasClosed = close
                });

                IsActive = false;
                OnDeactivate(close);

                Deactivated(this, new DeactivationEventArgs
                {
                    WasClosed = close
                });
            }
        }

        public virtual void CanClose(Action<bool> callback)
        {
            // The callback must not be null; if it is not, it is told straight away that closing
            // is allowed.
            Ensure.Any.IsNotNull(callback);
            callback(true);
        }

        [NoChangeTracking]
        public virtual string DisplayName
        {
            get => _displayName;
            set => this.RaiseAndSetIfChanged(ref _displayName, value);
        }

        public bool IsNotifying { get; set; }

        public void NotifyOfPropertyChange(string propertyName)
        {
            this.RaisePropertyChanged(propertyName);
        }

        public void Refresh()
        {
            // An empty property name tells listeners that every property may have changed.
            this.RaisePropertyChanged(string.Empty);
        }

        protected virtual void OnActivate()
        {
            // no op
        }

        protected virtual void OnDeactivate(bool close)
        {
            // no op
        }

        protected virtual void OnInitialize()
        {
            // no op
        }
    }
}
