/*
 * Maps six Ctrl key combinations onto three scroll callbacks, each given a step of -1 or +1. The
 * key event is marked handled only when one of those keys matched.
 */
using System;
using System.Windows.Input;

namespace CyleMex.Controls
{
    /// <summary>
    /// Ctrl+Up/Down, Ctrl+Left/Right and Ctrl+PageUp/PageDown: the scale channel's range, the time range and the scale channel.
    /// </summary>
    public static class ScrollKeys
    {
        public static void Handle(KeyEventArgs e, Action<int> scrollAnalogRange, Action<int> scrollPointRange, Action<int> scrollAnalogChannel)
        {
            // The check is for exact equality, so Ctrl+Shift or Ctrl+Alt with the same keys does
            // nothing and leaves the event unhandled.
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.Up:
                    scrollAnalogRange(-1);
                    break;
                case Key.Down:
                    scrollAnalogRange(1);
                    break;
                case Key.Left:
                    scrollPointRange(-1);
                    break;
                case Key.Right:
                    scrollPointRange(1);
                    break;
                case Key.PageUp:
                    scrollAnalogChannel(-1);
                    break;
                case Key.PageDown:
                    scrollAnalogChannel(1);
                    break;
                default:
                    // Any other key returns before Handled is set, so the event keeps routing to
                    // other handlers.
                    return;
            }
            // Marking the event handled stops the control's default behavior for the key, such as
            // arrow navigation.
            e.Handled = true;
        }
    }
}
