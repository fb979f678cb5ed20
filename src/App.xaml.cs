/*
 * Starts the single main window. A named mutex keeps a second process from opening another window.
 * Input-method use is switched off for every element. The window rectangle then takes its values
 * in three steps: a default, then a "/p:x,y" argument, then the position and size the native
 * library writes back. The result is pulled inside the work area before the window is shown. Any
 * SystemException thrown during startup is caught and the method returns without a window.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace AtokPh
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>    
    public partial class App : Application
    {
        /// <summary>
        /// The argument format is "/p:x,y", for example "/p:100,200".
        /// </summary>
        private const string OPTION_EXEC_POSITION = "/p:";
        /// <summary>
        /// Static and named after the assembly, so other processes of the same name in the session
        /// open the same mutex; it lives as long as the process.
        /// </summary>
        private static Mutex mExecMutex = new Mutex(false, Assembly.GetExecutingAssembly().GetName().Name);
 
        /// <summary>
        /// Rect is a struct, so it is passed by ref and the caller's copy is changed. For example,
        /// in a work area of 0,0,1920,1040, a rect with X 1800 and Width 400 keeps width 400, ends
        /// at 2200 and shifts left by 280 to X 1520. Width is shrunk before shifting, so the clamp
        /// to the left edge cannot push the right edge back out.
        /// </summary>
        private void ClipRect(ref Rect aTargetRect, Rect aClipRect)
        {
            // 横幅にフィットさせる
            aTargetRect.Width = Math.Min(aTargetRect.Width, aClipRect.Width);
            if (aTargetRect.Right > aClipRect.Right)
            {
                aTargetRect.X -= aTargetRect.Right - aClipRect.Right;
            }
            if (aTargetRect.X < aClipRect.X)
            {
                aTargetRect.X = aClipRect.X;
            }

            // 縦幅にフィットさせる
            aTargetRect.Height = Math.Min(aTargetRect.Height, aClipRect.Height);
            if (aTargetRect.Bottom > aClipRect.Bottom)
            {
                aTargetRect.Y -= aTargetRect.Bottom - aClipRect.Bottom;
            }
            if (aTargetRect.Y < aClipRect.Y)
            {
                aTargetRect.Y = aClipRect.Y;
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // 多重起動を防ぐ
                if (!mExecMutex.WaitOne(0, false))
                {
                    // WaitOne(0) returns false at once if another process holds the mutex; the
                    // return stops the window from being built.
                    Shutdown();
                    return;
                }

                // TSFの横取り対策(横取りのためTSFだとなぜかIMEがONにならないため)
                InputMethod.IsInputMethodEnabledProperty.OverrideMetadata(
                    typeof(DependencyObject),
                    new FrameworkPropertyMetadata(
                        false,
                        FrameworkPropertyMetadataOptions.None,
                        null,
                        (d, o) => false)
                );

                MainWindow main_window = new MainWindow();
                // デフォルト表示位置
                int x = (int)(SystemParameters.WorkArea.Width * 2.0 / 3.0);
                // The default sits at two thirds across and one third down the work area, for
                // example 1280,346 for a 1920x1040 area.
                int y = (int)(SystemParameters.WorkArea.Height * 1.0 / 3.0);
                // Width and height start from the size set on the window itself.
                int w = (int)main_window.Width;
                int h = (int)main_window.Height;

                // 引数チェック
                foreach (string arg in e.Args)
                {
                    // The match is case-insensitive, and the last valid "/p:" wins. "/p:100" or
                    // "/p:a,b" fails the check and leaves the earlier values.
                    if (arg.StartsWith(OPTION_EXEC_POSITION, StringComparison.CurrentCultureIgnoreCase))
                    {
                        string[] params_sep = arg.Substring(OPTION_EXEC_POSITION.Length).Split(',');
                        int arg_x, arg_y;
                        if (2 == params_sep.Length && int.TryParse(params_sep[0], out arg_x) && int.TryParse(params_sep[1], out arg_y))
                        {
                            x = arg_x;
                            y = arg_y;
                        }
                    }
                }

                // データから表示位置を上書きする
                AtokPhDll.PH_GetProofWindowPosition(ref x, ref y);
                // Both calls get the current values by ref and run after argument parsing, so
                // anything they write takes precedence over "/p:". Their bool results are not
                // used.
                AtokPhDll.PH_GetProofWindowSize(ref w, ref h);

                // 位置の調整
                Rect pos = new Rect(x, y, w, h);
                // SystemParameters.WorkArea is the primary display's work area, so the window is
                // kept on that display.
                ClipRect(ref pos, SystemParameters.WorkArea);

                // Manual placement is needed, or Left and Top would be ignored in favour of a
                // computed start location.
                main_window.WindowStartupLocation = WindowStartupLocation.Manual;
                main_window.Left = pos.Left;
                main_window.Top = pos.Top;
                main_window.Width = pos.Width;
                main_window.Height = pos.Height;
                main_window.Show();
            }
            catch (SystemException)
            {
            }
        }
    }
}
