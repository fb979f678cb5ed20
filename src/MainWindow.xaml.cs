/*
 * Shows the data of a shared MainModel and keeps it current: once the native window exists, the
 * handle is given to the AtokPhDll engine, and the model is refreshed whenever the engine's
 * registered update message arrives. Closing the window saves its position and size through the
 * engine, clears the model's confirmation flag and withdraws the handle. Resizing is handled here:
 * a pointer within RESIZE_EDGE of an edge selects a cell of a 3x3 table that supplies the cursor
 * and a Win32 hit-test code. A left press on such a cell is passed to Windows as a non-client
 * press, so the system carries out the resize.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AtokPh
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Frees WPF's mouse capture so that the non-client press sent next can start the system's
        /// resize drag.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Win32 non-client left-button-down message; its wParam carries one of the HT hit-test
        /// codes below, naming the edge or corner being resized.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int HTLEFT = 10;
        private const int HTRIGHT = 11;
        private const int HTTOP = 12;
        private const int HTTOPLEFT = 13;
        private const int HTTOPRIGHT = 14;
        private const int HTBOTTOM = 15;
        private const int HTBOTTOMLEFT = 16;
        private const int HTBOTTOMRIGHT = 17;

        // 端からこの幅の内側をリサイズ領域とする
        private const double RESIZE_EDGE = 4.0;

        // [上中下, 左中右] の順に並べた端ごとのマウス情報(中央は null)
        private readonly MouseInfo[,] mMouseInfos =
        {
            { new MouseInfo(HTTOPLEFT, Cursors.SizeNWSE), new MouseInfo(HTTOP, Cursors.SizeNS), new MouseInfo(HTTOPRIGHT, Cursors.SizeNESW) },
            { new MouseInfo(HTLEFT, Cursors.SizeWE), null, new MouseInfo(HTRIGHT, Cursors.SizeWE) },
            { new MouseInfo(HTBOTTOMLEFT, Cursors.SizeNESW), new MouseInfo(HTBOTTOM, Cursors.SizeNS), new MouseInfo(HTBOTTOMRIGHT, Cursors.SizeNWSE) },
        };

        /// <summary>
        /// One instance serves as DataContext and is refreshed both on load and on each engine
        /// message.
        /// </summary>
        private readonly MainModel mModel = new MainModel();
        /// <summary>
        /// Stays zero until SourceInitialized reads the engine's message id; WndProc compares every
        /// message against it.
        /// </summary>
        private uint mUpdateMessage;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = mModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the model once at startup, before any update message can arrive.
            mModel.Update();
        }

        /// <summary>
        /// エンジンにウィンドウハンドルを渡し、更新メッセージを受け取る。
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // The handle exists only from SourceInitialized onward, which is why the engine is
            // registered here and not in the constructor.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            mUpdateMessage = AtokPhDll.PH_GetProofWindowUpdateMessage();
            AtokPhDll.PH_SetProofWindowHandle(handle);
            HwndSource.FromHwnd(handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The id is held as uint, so msg is cast before comparing.
            if ((uint)msg == mUpdateMessage)
            {
                mModel.Update();
                handled = true;
            }
            // Messages other than the update message leave handled false, so WPF still processes
            // them.
            return IntPtr.Zero;
        }

        /// <summary>
        /// 位置とサイズを保存し、表示した新着を確認済みにする。
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The casts truncate, so a Left of 100.7 is saved as 100.
            AtokPhDll.PH_SetProofWindowPosition((int)Left, (int)Top);
            AtokPhDll.PH_SetProofWindowSize((int)ActualWidth, (int)ActualHeight);
            mModel.ClearConfirmationFlag();
            AtokPhDll.PH_RemoveProofWindowHandle();
        }

        private MouseInfo GetMouseInfo(MouseEventArgs e)
        {
            Point pos = e.GetPosition(this);
            // With ActualWidth 300: X 2 gives col 0, X 297 gives col 2 because 296 <= 297, and X
            // 150 gives col 1; rows follow the same rule on Y.
            int col = pos.X < RESIZE_EDGE ? 0 : (ActualWidth - RESIZE_EDGE <= pos.X ? 2 : 1);
            int row = pos.Y < RESIZE_EDGE ? 0 : (ActualHeight - RESIZE_EDGE <= pos.Y ? 2 : 1);
            return mMouseInfos[row, col];
        }

        private void Window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // In the center cell the lookup yields null, which removes the window's cursor
            // override.
            Cursor = GetMouseInfo(e)?.CursorType;
        }

        /// <summary>
        /// 端での左クリックはシステムに渡してリサイズさせる。
        /// </summary>
        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MouseInfo info = GetMouseInfo(e);
            if (info != null)
            {
                ReleaseCapture();
                // The hit-test code tells Windows which edge or corner to drag.
                SendMessage(new WindowInteropHelper(this).Handle, WM_NCLBUTTONDOWN, (IntPtr)info.HitTest, IntPtr.Zero);
                // Marking the event handled keeps the press from reaching controls under the edge.
                e.Handled = true;
            }
        }

        private void TitleArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which holds inside this handler.
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            // ボタンから開いたメニューは DataContext を引き継がないため渡す
            SettingButton.ContextMenu.DataContext = DataContext;
            // Anchors the menu to the button so it opens beside it.
            SettingButton.ContextMenu.PlacementTarget = SettingButton;
            SettingButton.ContextMenu.IsOpen = true;
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens modally with this window as owner and returns once the dialog closes.
            new AboutDialog { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Tag に ImageManager のキーを持つ画像に、表示中の DPI に合う画像を設定する。
        /// </summary>
        private void IconImage_Loaded(object sender, RoutedEventArgs e)
        {
            var image = (Image)sender;
            // Only the horizontal DPI is used to pick the image.
            SetIconImage(image, VisualTreeHelper.GetDpi(image).PixelsPerInchX);
        }

        private void IconImage_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            SetIconImage((Image)sender, e.NewDpi.PixelsPerInchX);
        }

        private static void SetIconImage(Image aImage, double aDpi)
        {
            // The Tag has to hold a key string for the lookup.
            aImage.Source = new BitmapImage(ImageManager.GetPreferredImage((string)aImage.Tag, aDpi));
        }
    }
}
