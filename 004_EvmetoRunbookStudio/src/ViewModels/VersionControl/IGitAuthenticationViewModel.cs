/*
 * Common contract for a git provider sign-in: the provider name, user name, avatar and connection
 * state, with Connect, Disconnect, Edit and Cancel commands.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public interface IGitAuthenticationViewModel : IDisposable
{
    string Avatar { get; }
    string UserName { get; }

    ReactiveCommand<Unit, Unit> Cancel { get; }

    ReactiveCommand<Unit, Unit> Connect { get; }

    ReactiveCommand<Unit, Unit> Disconnect { get; }

    ReactiveCommand<Unit, Unit> Edit { get; }

    string ProviderName { get; }

    bool IsConnected { get; }
}
