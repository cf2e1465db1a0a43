/*
 * Shows a borderless green message window with a wait cursor while the test application starts,
 * and closes it afterwards. The static field w holds the open window and is shared by show_wait
 * and close_wait. Both run their work through a dispatcher, because a WPF window may only be
 * touched from the thread that owns it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VELMENO.UnitTest;
using System.Linq.Expressions;
using System.Windows.Threading;
using VELMENO;

namespace IcuTesting.WPF
{
    class WaitWindow : Window
    {
        /// <summary>
        /// The wait window currently shown, or null.
        /// </summary>
        static Window w;
        public WaitWindow(string msg)
        {
            Title = "";
            SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
			WindowStyle = System.Windows.WindowStyle.None;
			AllowsTransparency = true;
			this.Background = new SolidColorBrush( Color.FromRgb( 220, 255, 220 ) );
			this.BorderThickness = new Thickness( 2 );
			this.BorderBrush = Brushes.DarkGreen;
            this.Content = new Label{
                Content = msg,
                Margin = new Thickness( 50, 30, 50, 30 ),
                FontSize = 20.0,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center 
            };
        }
        /// <summary>
        /// Created on the application's dispatcher, so the window belongs to the UI thread.
        /// </summary>
        internal static void show_wait( string msg )            
        {
            VELMENO.GuiUtil.Invoke( Application.Current.Dispatcher, () =>
                {
                    w = new WaitWindow( msg );
                    w.Cursor = Cursors.Wait;
                    w.Show();
                });
        }
        internal static void close_wait()
        {
            if (w != null)
            {
                // Runs on the window's own dispatcher. w is cleared there after closing, so a
                // later call finds nothing to close.
                VELMENO.GuiUtil.Invoke(w, () =>
                {
                    w.Close();
                    w = null;
                });
            }
        }
    }
}
