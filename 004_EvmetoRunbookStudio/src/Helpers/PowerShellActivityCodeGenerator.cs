/*
 * Adapts one Activity to ICodeGenerator by passing it, with the splatting flag, to a
 * PowerShellCodeGenerator. Both constructor arguments are checked at construction and throw
 * ArgumentNullException when null.
 */
using System;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ICodeGenerator = Evmeto.RunbookStudio.Helpers.ICodeGenerator;

namespace Evmeto.RunbookStudio.Helpers;

public sealed class PowerShellActivityCodeGenerator(IDiscoveryService discoveryService, Activity activity) : ICodeGenerator
{
    private readonly IDiscoveryService _discoveryService = discoveryService ?? throw new ArgumentNullException(nameof(discoveryService));
    private readonly Activity _activity = activity ?? throw new ArgumentNullException(nameof(activity));

    public async Task<string> GenerateCodeAsync(bool splatting = false)
    {
        // A new PowerShellCodeGenerator is built on every call, so no generator state carries over
        // between calls or between the sync and async methods.
        var codeGenerator = new PowerShellCodeGenerator(_discoveryService);
        return await codeGenerator.GenerateCodeAsync(_activity, splatting);
    }

    public string GenerateCode(bool splatting = false)
    {
        var codeGenerator = new PowerShellCodeGenerator(_discoveryService);
        return codeGenerator.GenerateCode(_activity, splatting);
    }
}
