/*
 * Named text constants for UI symbols, each written as an XML numeric character reference; a
 * reference becomes one character only where the text is parsed as XML, and otherwise it stays as
 * literal text.
 */
namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// These are const strings, so their values are compiled into each caller, and callers in other
    /// assemblies must be rebuilt to pick up a change.
    /// </summary>
    public static class Symbols
    {
        public const string Junction = "&#x1F4A2;";

        /// <summary>
        /// References in the E000 to F8FF range point into the Unicode Private Use Area, so what
        /// they show depends on the font the text is rendered with.
        /// </summary>
        public const string AddSymbol = "&#xE109;";
        public const string AsteriskSymbol = "&#x2731;";
        public const string BellSymbol = "&#x1F514;";
        public const string Bullet = "&#2024;";
        public const string CancelSymbol = "&#xE10A;";
        public const string CheckMarkSymbol = "&#xE10B;";
        public const string CloudSymbol = "&#x2601;";
        public const string CopySymbol = "&#xE16F;";
        public const string CompletedSymbol = "&#xE930;";
        public const string DeleteSymbol = "&#x274C;";
        public const string DeltaSymbol = "&#x394;";
        public const string DisabledSymbol = "&#x26D4;";
        public const string DiscardSymbol = "&#xE107;";
        public const string DownloadSymbol = "&#xE118;";
        public const string EditSymbol = "&#xE104;";
        public const string ExclamationSymbol = "&#xE171";
        public const string ImportantSymbol = "&#xE171;";
        public const string FindSymbol = "&#xE11A;";
        public const string FlagSymbol = "&#xE129;";
        public const string FolderSymbol = "&#xE188;";
        public const string FullScreenSymbol = "&#xE1D9;";
        public const string HideSymbol = "&#xE16A;";
        public const string ImportSymbol = "&#xE150;";
        public const string ImportAllSymbold = "&#xE151;";
        public const string InfoSymbol = "&#x24D8;";
        public const string LinkSymbol = "&#xE167;";
        public const string MoreSymbol = "&#xE10C;";
        public const string NextSymbol = "&#xE111;";
        /// <summary>
        /// NoSymbol has the same value as CancelSymbol, so both show the same glyph; changing one
        /// does not change the other.
        /// </summary>
        public const string NoSymbol = "&#xE10A;";
        public const string OutSymbol = "&#xE110;";
        public const string PinSymbol = "&#xE141;";
        public const string PlaySymbol = "&#xE102;";
        public const string PublishSymbol = "&#xE12B;";
        public const string RefreshSymbol = "&#xE117;";
        public const string RepairSymbol = "&#xE15E;";
        public const string ResumeSymbol = "&#xE10D;";
        public const string RemoveSymbol = "&#xE108;";
        public const string RepeatSymbol = "&#xE1CD;";
        public const string RotateSymbol = "&#xE14A;";
        public const string SuspendSymbol = "&#xE103;";
        /// <summary>
        /// UploadSymbol shares its value with OutSymbol.
        /// </summary>
        public const string UploadSymbol = "&#xE110;";
        public const string SaveSymbol = "&#xE105;";
        public const string ShowSymbol = "&#xE169;";
        public const string StopSymbol = "&#xE15B;";
        public const string SwitchSymbol = "&#xE13C;";
        public const string SyncSymbol = "&#xE149;";
        public const string WarningSymbol = "&#x26A0;";
        /// <summary>
        /// YesSymbol shares its value with CheckMarkSymbol.
        /// </summary>
        public const string YesSymbol = "&#xE10B;";
    }
}
