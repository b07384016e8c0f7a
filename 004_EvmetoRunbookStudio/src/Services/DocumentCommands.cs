/*
 * Declares four shared WPF routed commands for document actions: closing all, copying a file path,
 * opening the containing folder and saving.
 */
using System.Windows.Input;

namespace Evmeto.RunbookStudio.Services
{
	public static class DocumentCommands
	{
		public static readonly RoutedCommand CloseAll = new RoutedCommand();
		public static readonly RoutedCommand CopyFilePath = new RoutedCommand();
		public static readonly RoutedCommand OpenContainingFolder = new RoutedCommand();
		public static readonly RoutedCommand Save = new RoutedCommand();
	}
}
