// Stand-in for Panuon.UI.Silver's Notice (the library is not served here): a toast window in the
// bottom-right corner of the screen that shows a title, a text and an icon, and closes by itself
// after the given number of seconds. Toasts shown together stack upwards.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Panuon.UI.Silver
{
    public static class Notice
    {
        private const double Gap = 8;
        private static readonly List<Window> OpenNotices = new List<Window>();

        /// <summary>
        /// Shows a toast with the message and title, closed after durationSeconds.
        /// </summary>
        public static void Show(string message, string title, double durationSeconds, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => Show(message, title, durationSeconds, icon)));
                return;
            }

            var text = new StackPanel();
            text.Children.Add(new TextBlock { Text = title ?? string.Empty, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) });
            text.Children.Add(new TextBlock { Text = message ?? string.Empty, TextWrapping = TextWrapping.Wrap });
            var row = new DockPanel();
            var glyph = MessageBoxIconGlyph.Create(icon);
            if (glyph != null)
            {
                row.Children.Add(glyph);
            }
            row.Children.Add(text);

            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Width = 320,
                SizeToContent = SizeToContent.Height,
                Content = new Border
                {
                    Background = Brushes.White,
                    BorderBrush = "#D0D0D0".ToColor().ToBrush(),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(14, 10, 14, 10),
                    Child = row
                }
            };
            window.MouseLeftButtonUp += (sender, e) => window.Close();
            window.Closed += (sender, e) =>
            {
                OpenNotices.Remove(window);
                Arrange();
            };
            window.ContentRendered += (sender, e) => Arrange();

            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Math.Max(0, durationSeconds)) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                window.Close();
            };

            OpenNotices.Add(window);
            window.Left = SystemParameters.WorkArea.Right - window.Width - Gap;
            window.Top = SystemParameters.WorkArea.Bottom;
            window.Show();
            Arrange();
            timer.Start();
        }

        /// <summary>
        /// Stacks the open toasts upwards from the bottom-right corner, the newest lowest.
        /// </summary>
        private static void Arrange()
        {
            double bottom = SystemParameters.WorkArea.Bottom - Gap;
            for (int i = OpenNotices.Count - 1; i >= 0; i--)
            {
                var window = OpenNotices[i];
                window.Left = SystemParameters.WorkArea.Right - window.Width - Gap;
                window.Top = bottom - window.ActualHeight;
                bottom = window.Top - Gap;
            }
        }
    }
}
