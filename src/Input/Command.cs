/*
 * Defines the application's WPF routed UI commands as static get-only properties, each built once
 * during type initialization and shared by every user. Each pairs a display text with a command
 * name and names this class as owner. No execute or can-execute logic lives here, so elements that
 * raise these commands need command bindings that supply it.
 */
using System.Windows.Input;

using CyleMex.Input;

namespace CyleMex.Input
{
    public class Command
    {
        /// <summary>
        /// The first argument is the Text shown in menus and tooltips, the second the Name. Here
        /// the first four texts are Chinese, while most later ones are English.
        /// </summary>
        public static RoutedUICommand Sample { get; } = new RoutedUICommand("采样", "Sample", typeof(Command));
        public static RoutedUICommand Cursor { get; } = new RoutedUICommand("游标", "Cursor", typeof(Command));
        public static RoutedUICommand Adapt { get; } = new RoutedUICommand("自适应", "Adapt", typeof(Command));
        public static RoutedUICommand Reset { get; } = new RoutedUICommand("重置", "Reset", typeof(Command));
        public static RoutedUICommand Enter { get; } = new RoutedUICommand("Enter", "Enter", typeof(Command));
        public static RoutedUICommand PickColor { get; } = new RoutedUICommand("PickColor", "PickColor", typeof(Command));
        public static RoutedUICommand Clear { get; } = new RoutedUICommand("Clear", "Clear", typeof(Command));

        public static RoutedUICommand RefreshSampleConfig { get; } = new RoutedUICommand("RefreshSampleConfig", "RefreshSampleConfig", typeof(Command));
        public static RoutedUICommand CreateSampleConfig { get; } = new RoutedUICommand("CreateSampleConfig", "CreateSampleConfig", typeof(Command));
        public static RoutedUICommand DeleteSampleConfig { get; } = new RoutedUICommand("DeleteSampleConfig", "DeleteSampleConfig", typeof(Command));

        public static RoutedUICommand ManageSampleConfig { get; } = new RoutedUICommand("...", "ManageSampleConfig", typeof(Command));
        public static RoutedUICommand UpdateSampleConfig { get; } = new RoutedUICommand("Update", "UpdateSampleConfig", typeof(Command));
        public static RoutedUICommand ResetSampleConfig { get; } = new RoutedUICommand("Reset", "ResetSampleConfig", typeof(Command));
        public static RoutedUICommand ImportQuickConfig { get; } = new RoutedUICommand("ImportConfig", "ImportQuickConfig", typeof(Command));

        public static RoutedUICommand OpenParameterFile { get; } = new RoutedUICommand("Open", "OpenParameterFile", typeof(Command));

        /// <summary>
        /// Unlike the others, its Name, "Export CSV", contains a space and differs from the
        /// property name, so any lookup by Name must use that exact string.
        /// </summary>
        public static RoutedUICommand ExportCSVFile { get; } = new RoutedUICommand("Export CSV", "Export CSV", typeof(Command));

    }
}
