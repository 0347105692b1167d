/*
 * Opens the blackbox view in a new WPF window, owned by a native handle, and returns that window's
 * handle. The view model is built later, when the chart raises Loaded. Failures are handled in two
 * stages. A failure while the window is being built shows a warning and returns IntPtr.Zero. A
 * failure in the later model build shows the same warning and closes the window, after a non-zero
 * handle has already been returned.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using CyleMex.Blackbox.Models;
using CyleMex.Blackbox.ViewModel;
using CyleMex.OscilloScope;
using CyleMex.Resource;

namespace CyleMex.Blackbox
{
    public static class BlackboxManager
    {
        /// <summary>
        /// 打开黑匣子
        /// </summary>
        /// <param name="parent">父窗口句柄</param>
        /// <returns>黑匣子窗口句柄</returns>
        public static IntPtr OpenFrame(IntPtr parent, BlackboxItem data, int analogChannelCount, IEnumerable<ChannelSource> analogChannels, int digitalChannelCount, IEnumerable<ChannelSource> digitalChannels)
        {
            try
            {
                var window = new Window();
                var helper = new WindowInteropHelper(window);
                // Setting Owner from a raw handle ties the window to a native parent; passing
                // IntPtr.Zero leaves it without an owner.
                helper.Owner = parent;

                BlackboxView view = new BlackboxView();
                // The view model needs the chart control, so it is created only once the chart has
                // loaded, after Show and after OpenFrame has returned.
                view.chart.Loaded += (s, e) =>
                {
                    try
                    {
                        // Setting DataContext here is what binds the view to the data and channel
                        // lists passed to OpenFrame.
                        view.DataContext = new BlackboxViewModel(view.chart, data, analogChannelCount, analogChannels, digitalChannelCount, digitalChannels);
                    }
                    catch (Exception)
                    {
                        // Errors in the deferred build cannot reach OpenFrame's catch, so they are
                        // handled here by warning the user and closing the already shown window.
                        ShowOpenFileFail(parent);
                        window.Close();
                    }
                };
                window.Content = view;
                window.Show();
                // The handle exists here because Show has created the native window.
                return helper.Handle;
            }
            catch (Exception)
            {
                ShowOpenFileFail(parent);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Shows a modal warning with an OK button, owned by the given handle, using localized
        /// texts and StringResource.LangId.
        /// </summary>
        private static void ShowOpenFileFail(IntPtr parent)
        {
            Win32MessageBox.Show(parent,
                StringResource.OpenFileFail,
                StringResource.Tips,
                MessageBoxButton.OK,
                MessageBoxImage.Warning,
                StringResource.LangId);
        }
    }
}
