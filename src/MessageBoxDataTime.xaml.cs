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
  #region MessageBoxDataTime dialog form

  public partial class MessageBoxDataTime : Window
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
    /// Initializes a new instance of the <see cref="MessageBoxDataTime" /> class.
    /// </summary>
    public MessageBoxDataTime()
    {
      // InitializeComponent must run first, because TB_Date and TB_Time are null until the XAML
      // has been loaded.
      InitializeComponent();

      // assign the current system date and time
      TB_Date.Text = DateTime.Now.ToShortDateString();
      // Both strings follow the current culture's formats, so the text the caller reads back
      // depends on the user's regional settings.
      TB_Time.Text = DateTime.Now.ToLongTimeString();
    }


    /// <summary>
    /// Handles the Click event of the BT_Send control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
    private void BT_Send_Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult is only valid when the window was opened with ShowDialog. It also
      // ends the modal loop, which makes ShowDialog return true.
      DialogResult = true;
      Close();
    }

    /// <summary>
    /// Handles the ContentRendered event of the Window control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
    private void Window_ContentRendered(object sender, EventArgs e)
    {
      // ContentRendered fires after the first render, when the boxes can take focus. The second
      // call moves focus away from TB_Date, so the caret starts in TB_Time.
      TB_Date.Focus();
      TB_Time.Focus();
    }

    /// <summary>
    /// Gets the answer date.
    /// </summary>
    /// <value>
    /// The answer date.
    /// </value>
    public string AnswerDate
    {
      // This returns the raw, editable text with no validation, so callers must parse it
      // themselves and handle bad input.
      get { return TB_Date.Text; }
    }

    /// <summary>
    /// Gets the answer time.
    /// </summary>
    /// <value>
    /// The answer time.
    /// </value>
    public string AnswerTime
    {
      get { return TB_Time.Text; }
    }

    /// <summary>
    /// Handles the Click event of the BT_Cancel control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
    private void BT_Cancel_Click(object sender, RoutedEventArgs e)
    {
      // A false result lets the caller tell Cancel apart from Send.
      DialogResult = false;
      Close();
    }

    /// <summary>
    /// Handles the Loaded event of the Window control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {

    }

    /// <summary>
    /// Called when [source initialized].
    /// </summary>
    /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
    protected override void OnSourceInitialized(EventArgs e)
    {
      // The window handle exists only from this point, before the window is first shown.
      var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
      // Clearing WS_SYSMENU removes the system menu and the title-bar close box, so the dialog can
      // only be answered through its own buttons.
      SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
      // The style is changed before the base call raises SourceInitialized, so handlers of that
      // event already see the new style.
      base.OnSourceInitialized(e);
    }

  }
  #endregion

}
