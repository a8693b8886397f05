using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using NLog;

namespace QR7Labeller
{
  #region MessageBoxYesNo dialog form

  /// <summary>
  /// Logica di interazione per MessageBoxYesNo.xaml
  /// </summary>
  public partial class MessageBoxYesNo : Window
  {
    /// <summary>
    /// Imports the specified DLLs
    /// </summary>
    /// <param name="hWnd"></param>
    /// <param name="bRevert"></param>
    /// <returns></returns>
    [DllImport("user32.dll")]
    private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

    /// <summary>
    /// Imports the specified DLLs
    /// </summary>
    /// <param name="hMenu"></param>
    /// <param name="uIDEnableItem"></param>
    /// <param name="uEnable"></param>
    /// <returns></returns>
    [DllImport("user32.dll")]
    private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

    /// <summary>
    /// Imports the specified DLLs
    /// </summary>
    /// <param name="hWnd"></param>
    /// <param name="nIndex"></param>
    /// <returns></returns>
    [DllImport("user32.dll")]
    private static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

    /// <summary>
    /// Imports the specified DLLs
    /// </summary>
    /// <param name="hWnd"></param>
    /// <param name="nIndex"></param>
    /// <param name="dwNewLong"></param>
    /// <returns></returns>
    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

    private const uint MF_BYCOMMAND = 0x00000000;
    private const uint MF_GRAYED = 0x00000001;
    private const uint MF_ENABLED = 0x00000000;

    private const uint SC_CLOSE = 0xF060;
    private const int WM_SHOWWINDOW = 0x00000018;
    private const int WM_CLOSE = 0x10;

    private const int GWL_STYLE = -16;
    private const uint WS_SYSMENU = 0x00080000;

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageBoxYesNo" /> class.
    /// </summary>
    public MessageBoxYesNo()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Handles the Click event of the BT_Yes control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
    private void BT_Yes_Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult requires the window to have been opened with ShowDialog. It also
      // closes the modal loop with a true result.
      DialogResult = true;
      Close();
    }

    /// <summary>
    /// Handles the Click event of the BT_No control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
    private void BT_No_Click(object sender, RoutedEventArgs e)
    {
      // A false result is what ShowDialog returns for No, so callers must test for true rather
      // than for non-false.
      DialogResult = false;
      Close();
    }

    /// <summary>
    /// Handles the ContentRendered event of the Window control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
    private void Window_ContentRendered(object sender, EventArgs e)
    {
      // Focus is set only once content has rendered, so TB_Text can accept it.
      TB_Text.Focus();
    }

    /// <summary>
    /// Called when [source initialized].
    /// </summary>
    /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
    protected override void OnSourceInitialized(EventArgs e)
    {
      // The HWND is first available here, before the window becomes visible.
      var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
      // Without WS_SYSMENU there is no title-bar close box or system menu, so the user must pick
      // Yes or No.
      SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
      // The style is already cleared when the base class raises SourceInitialized.
      base.OnSourceInitialized(e);
    }

  }

  #endregion

}
