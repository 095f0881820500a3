using System;
using System.Windows;

namespace EmailParserFrontendApp.InternalServices
{
    /// <summary>
    /// Keeps the main window's place, size, maximized state and splitter position in the user settings.
    /// </summary>
    public static class UIPositionsAndSizes
    {
        /// <summary>
        /// False when nothing was saved yet (a size of 0) or the saved place is off every screen;
        /// the window then keeps its default place and size.
        /// </summary>
        public static bool RestorePositionAndSize(Window window)
        {
            var settings = Properties.Settings.Default;
            if (settings.MainWindowSplitterPosition > 0 && window is MainWindow main_window)
            {
                main_window.splitter_distance = settings.MainWindowSplitterPosition;
            }

            if (settings.MainWindowSizeW <= 0 || settings.MainWindowSizeH <= 0)
            {
                return false;
            }

            var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            if (!screen.IntersectsWith(new Rect(settings.MainWindowLocationX, settings.MainWindowLocationY,
                settings.MainWindowSizeW, settings.MainWindowSizeH)))
            {
                return false;
            }

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = settings.MainWindowLocationX;
            window.Top = settings.MainWindowLocationY;
            window.Width = settings.MainWindowSizeW;
            window.Height = settings.MainWindowSizeH;
            if (settings.MainWindowIsMaximized)
            {
                window.WindowState = WindowState.Maximized;
            }
            return true;
        }

        public static void SavePositionAndSize(Window window)
        {
            var settings = Properties.Settings.Default;
            // RestoreBounds holds the normal place and size also while maximized or minimized.
            var bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            if (!bounds.IsEmpty)
            {
                settings.MainWindowLocationX = bounds.Left;
                settings.MainWindowLocationY = bounds.Top;
                settings.MainWindowSizeW = bounds.Width;
                settings.MainWindowSizeH = bounds.Height;
            }
            settings.MainWindowIsMaximized = window.WindowState == WindowState.Maximized;
            if (window is MainWindow main_window)
            {
                settings.MainWindowSplitterPosition = main_window.splitter_distance;
            }
            settings.Save();
        }
    }
}
