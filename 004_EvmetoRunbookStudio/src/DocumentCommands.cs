/*
 * Declares shared WPF routed commands for document actions; a RoutedCommand carries no logic, so
 * what each does comes from command bindings where it is used.
 */
using System.Windows.Input;

namespace Evmeto.RunbookStudio
{
    public static class DocumentCommands
    {
        public static readonly RoutedCommand CloseAll = new RoutedCommand();
        public static readonly RoutedCommand CopyFilePath = new RoutedCommand();

        public static readonly RoutedCommand OpenContainingFolder = new RoutedCommand();

        public static readonly RoutedCommand Save = new RoutedCommand();
    }
}
