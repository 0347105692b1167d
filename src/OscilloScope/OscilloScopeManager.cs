/*
 * Shows the oscilloscope control in native windows. OpenOnlineFrame embeds a live control through
 * an HwndSource inside a caller-supplied parent window. OpenOfflineFrame loads a saved file into a
 * WPF window owned by that parent and backed by a MockClient. ExtractScopeFile unpacks an
 * archive's "osc" and "par" entries into temp files. Both open methods return a window handle, and
 * OpenOfflineFrame returns IntPtr.Zero on failure.
 */
using System;
using CyleMex.OscilloScope.Common;
using CyleMex.OscilloScope.DataBase;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Documents;
using System.IO;
using CyleMex.Resource;

namespace CyleMex.OscilloScope
{
    public static class OscilloScopeManager
    {
        /// <summary>
        /// 打开单轴示波器
        /// </summary>
        /// <param name="parent">父窗口句柄</param>
        /// <param name="x">子窗口X坐标</param>
        /// <param name="y">子窗口y坐标</param>
        /// <param name="width">子窗口宽度</param>
        /// <param name="height">子窗口高度</param>
        /// <param name="client">通讯接口</param>
        /// <returns>示波器窗口句柄</returns>
        public static IntPtr OpenOnlineFrame(IntPtr parent, int x, int y, int width, int height, IOscilloScopeClient client)
        {
            HwndSourceParameters param = new HwndSourceParameters("Oscillo Scope");
            param.PositionX = x;
            param.PositionY = y;
            param.Width = width;
            param.Height = height;
            param.ParentWindow = parent;
            param.WindowStyle = 0x5 << 0x1C;

            var source = new HwndSource(param);
            // The source window takes the control's size, which is set from width and height
            // below.
            source.SizeToContent = SizeToContent.WidthAndHeight;

            OscilloScopeHost control = new OscilloScopeHost(client);
            control.ParentWindow = parent;
            control.Width = width;
            control.Height = height;

            // AdornerDecorator gives the control an adorner layer, which an HwndSource root does
            // not provide by itself.
            var element = new AdornerDecorator { Child = control };

            source.RootVisual = element;
            source.AddHook(new HwndSourceHook(WndProc));
            return source.Handle;
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Leaves handled false and returns zero, so every message goes on to default
            // processing.
            return IntPtr.Zero;
        }

        /// <summary>
        /// 打开存档文件
        /// </summary>
        /// <param name="parent">父窗口</param>
        /// <param name="path">文件路径</param>
        /// <returns>示波器窗口句柄</returns>
        public static IntPtr OpenOfflineFrame(IntPtr parent, string path, string connect, string languagePostfix, IntPtr proc)
        {
            Window window = null;
            try
            {
                window = new Window();
                var helper = new WindowInteropHelper(window);
                // Ownership goes through WindowInteropHelper because parent is a native handle,
                // not a WPF Window.
                helper.Owner = parent;

                IOscilloScopeClient client = new MockClient();
                OscilloScopeHost scope = new OscilloScopeHost(client);
                window.Title = Path.GetFileName(path);
                window.Content = scope;
                window.Show();

                // helper.Handle is non-zero only after Show has created the window, so these
                // assignments must come after it.
                scope.ParentWindow = helper.Handle;
                scope.InitializeLanguage();
                scope.ConnectString = connect;
                scope.MultiLangDbPostfix = languagePostfix;
                var adapter = DbAdapterFactory.Create(System.IO.Path.GetExtension(path).TrimStart('.'));
                adapter.Path = path;
                adapter.ConnectString = connect;
                adapter.LanguagePostfix = languagePostfix;
                scope.DbModel = adapter.Load();
                return helper.Handle;
            }
            catch (Exception)
            {
                // Any exception above, including one from the adapter factory or Load, closes the
                // window, shows a warning over parent and leads to IntPtr.Zero.
                window?.Close();
                Win32MessageBox.Show(parent, 
                    StringResource.OpenFileFail,
                    StringResource.Tips,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    StringResource.LangId);
            }
            return IntPtr.Zero;
        }

        public static void ExtractScopeFile(string path, ref string scopePath, ref string paramPath)
        {
            using (var archive = new OpzArchive(path, false))
            {
                var tmpScopePath = Path.GetTempFileName();
                // GetTempFileName creates an empty file, so it is deleted and only its name is
                // reused with the new extension.
                File.Delete(tmpScopePath);
                tmpScopePath = Path.ChangeExtension(tmpScopePath, ".msmcsf");
                var tmpParamPath = Path.GetTempFileName();
                File.Delete(tmpParamPath);
                tmpParamPath = Path.ChangeExtension(tmpParamPath, ".msm");

                // The ref arguments are set only after both entries extract; if either extract
                // throws, they keep their old values and the archive is still disposed. Nothing
                // here deletes the temp files.
                archive.Extract(tmpScopePath, "osc");
                archive.Extract(tmpParamPath, "par");
                scopePath = tmpScopePath;
                paramPath = tmpParamPath;
            }
        }
    }
}
