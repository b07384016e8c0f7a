namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// Implemented by a smart module's discovery class: the Discovery program loads it from the
    /// module's discovery assembly to design an activity and then to turn it into a command.
    /// </summary>
    public interface IDiscoveryGateway
    {
        void DesignActivity(IDesignContext context);

        void FinalizeActivity(IFinalizeContext context);
    }
}
