/*
 * Result envelope holding a success flag plus data or error text. Each factory fills one text
 * field and leaves the other as an empty string.
 */
namespace Evmeto.RunbookStudio.Shared.Discovery
{
    public sealed class DiscoveryResponse
    {
        public bool Success { get; set; }
        public string Data { get; set; } = string.Empty;
        public string Error { get; set; } = string.Empty;

        /// <summary>
        /// Parameterless construction gives Success false with both texts empty.
        /// </summary>
        public DiscoveryResponse() { }

        public static DiscoveryResponse CreateSuccess(string data)
        {
            return new DiscoveryResponse
            {
                Success = true,
                Data = data,
            };
        }

        public static DiscoveryResponse CreateError(string error)
        {
            return new DiscoveryResponse
            {
                Success = false,
                Error = error,
            };
        }
    }
}
