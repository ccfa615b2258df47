/*
 * Keeps the updater as a tray application. Closing or minimizing hides the window and removes it
 * from the taskbar, and clicking the tray icon restores it. On initialization the list is filled
 * with view models of the product manager's products. On load the window switches to software
 * rendering, builds the tray icon and window icon from resource strings, and uses
 * App.GetTaskbarIconState to decide whether to restore the window. A static reference lets other
 * code reach the window through GetMainWindow, ShowFromOtherInstance and DisposeIcon, and calls
 * from other threads are passed to the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Updater.Properties;
using System.Windows.Forms;
using LoggerLibrary;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using App.Instances;
using Updater.ViewModels;

#pragma warning disable IDE1006

namespace Updater
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window, System.Windows.Forms.IWin32Window
  {
	#region Fields

	/// <summary>
	/// Set by the constructor, so it holds the most recently constructed window.
	/// </summary>
	static MainWindow _mainWindow;
	System.Windows.Forms.NotifyIcon _notifyIcon;
	/// <summary>
	/// Access flags that are OR-ed together in _isDesktopLocked for OpenInputDesktop.
	/// </summary>
	const uint DF_ALLOWOTHERACCOUNTHOOK = 0x0001;
	const uint DESKTOP_CREATEMENU = 0x0004;
	const uint DESKTOP_CREATEWINDOW = 0x0002;
	const uint DESKTOP_ENUMERATE = 0x0040;
	const uint DESKTOP_HOOKCONTROL = 0x0008;
	const uint DESKTOP_WRITEOBJECTS = 0x0080;
	const uint DESKTOP_READOBJECTS = 0x0001;
	const uint DESKTOP_SWITCHDESKTOP = 0x0100;
	const uint GENERIC_WRITE = 0x40000000;
	App app = (App)App.Current;

	#endregion

	[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
	private static extern IntPtr OpenInputDesktop(UInt32 dwFlags, bool bInherit, UInt32 dwDesiredAccess);

	[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
	private static extern bool CloseDesktop(IntPtr hDesktop);

	public MainWindow()
	{
	  _mainWindow = this;
	  InitializeComponent();
	}

	void OnInitialized(object sender, EventArgs e)
	{
	  // ToList builds every ProductViewModel once, at initialization.
	  ResultsList.ItemsSource = Model.ProductManager.Product.ProductManager.GetInstance().Products.Select(p => new ProductViewModel(p)).ToList();
	}

	void OnLoaded(object sender, RoutedEventArgs e)
	{
	  var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
	  // The cast assumes the window already has an HwndSource, which is true by the time Loaded
	  // fires.
	  hwndSource.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;

	  _notifyIcon = new System.Windows.Forms.NotifyIcon();

	  _notifyIcon.Text = string.Format(CultureInfo.CurrentCulture, ResourceStringTable.ReadString(9008), UpdaterCore.CurrentVersion);
	  _notifyIcon.Click += _notifyIcon_Click;
	  _notifyIcon.DoubleClick += _notifyIcon_DoubleClick;

	  _notifyIcon.Visible = true;

	  try
	  {
		// If the embedded stream cannot be turned into an icon, the error is logged and the
		// standard application icon is used instead.
		_notifyIcon.Icon = new System.Drawing.Icon(this.GetType().Assembly.GetManifestResourceStream(ResourceStringTable.ReadString(9013)));
	  }
	  catch(Exception ex)
	  {
		Core.Logger.LogError(string.Format(ResourceStringTable.ReadString(9072), ex.Message));

		_notifyIcon.Icon = System.Drawing.SystemIcons.Application;
	  }

	  UpdateTaskBar();

	  try
	  {
		Uri resource = new Uri(ResourceStringTable.ReadString(9145), UriKind.Relative);
		this.Icon = BitmapFrame.Create(resource);
	  }
	  catch(Exception ex)
	  {
		Core.Logger.LogError(string.Format(ResourceStringTable.ReadString(9214), ex.Message));
	  }

	  try
	  {
		// When the taskbar icon state is false, the window is restored to Normal. Otherwise
		// App.IsInitialized is set and WindowState is left unchanged.
		if(!App.GetTaskbarIconState())
		{
		  this.WindowState = WindowState.Normal;
		}
		else
		{
		  App.IsInitialized = true;
		}
	  }
	  catch(Exception ex)
	  {
		Core.Logger.LogError(string.Format(ResourceStringTable.ReadString(9273), ex.Message));
	  }
	}

	void OnClose(object sender, CancelEventArgs args)
	{
	  // Cancelling the close keeps the window object and the tray icon alive, and the window is
	  // hidden instead.
	  args.Cancel = true;
	  // Setting Minimized also raises OnStateChanged, so OnAfterClose can run twice. It only sets
	  // properties, so the second run leaves the same state.
	  this.WindowState = WindowState.Minimized;
	  OnAfterClose();
	}

	void OnStateChanged(object sender, EventArgs args)
	{
	  if(this.WindowState == WindowState.Minimized)
	  {
		OnAfterClose();
	  }
	}

	void OnLocationChanged(object sender, EventArgs e)
	{
	  if(this.WindowState != WindowState.Minimized)
	  {
		// The window is recentred when its width or height goes beyond the working area minus a
		// margin, or falls below a minimum. The margins and minimums are read from ResourceBlob.
		if(this.Width > Screen.PrimaryScreen.WorkingArea.Width - ResourceBlob.ReadInt32(1072)
		  || this.Width < ResourceBlob.ReadDouble(1076)
		  || this.Height > Screen.PrimaryScreen.WorkingArea.Height - ResourceBlob.ReadInt32(1084)
		  || this.Height < ResourceBlob.ReadDouble(1088))
		{
		  AdjustWindowPositionOnResize();
		}
	  }
	}

	private void _notifyIcon_Click(object sender, EventArgs e)
	{
	  ShowWindow();
	}

	private void _notifyIcon_DoubleClick(object sender, EventArgs e)
	{
	  ShowWindow();
	}

	private void _notifyIcon_BalloonTipClicked(object sender, EventArgs e)
	{
	  ShowWindow();
	}

	public void ShowFromOtherInstance()
	{
	  if(!this.Dispatcher.CheckAccess())
	  {
		// BeginInvoke only queues the call on the UI thread, so the calling thread does not wait.
		this.Dispatcher.BeginInvoke(new Action(ShowFromOtherInstance));
		return;
	  }

	  if(this.IsVisible)
	  {
		ShowWindow();
	  }
	  else
	  {
		// When the window is not visible, it is not shown; App.IsInitialized is cleared instead.
		App.IsInitialized = false;
	  }
	}

	public void ShowWindow()
	{
	  if(this.Dispatcher.CheckAccess())
	  {
		this.WindowStyle = WindowStyle.SingleBorderWindow;
		this.Visibility = Visibility.Visible;
		this.ShowInTaskbar = true;
		this.Activate();
		this.WindowState = WindowState.Normal;
	  }
	  else
	  {
		// Invoke blocks the calling thread until the UI thread has run ShowWindow.
		this.Dispatcher.Invoke(DispatcherPriority.Normal, new ShowWindowHandler(ShowWindow));
	  }
	}

	private void OnAfterClose()
	{
	  // Switching to the ToolWindow style before hiding keeps the window out of the taskbar.
	  this.WindowStyle = WindowStyle.ToolWindow;
	  this.Hide();
	  this.Visibility = Visibility.Hidden;
	  this.ShowInTaskbar = false;
	}

	void UpdateTaskBar()
	{
	  if(_notifyIcon != null)
	  {
		_notifyIcon.Visible = true;
	  }
	}

	public static MainWindow GetMainWindow()
	{
	  return _mainWindow;
	}

	public void DisposeIcon()
	{
	  if(MainWindow._mainWindow != null)
	  {
		if(MainWindow._mainWindow._notifyIcon != null)
		{
		  MainWindow._mainWindow._notifyIcon.Dispose();
		}
	  }
	}

	void AdjustWindowPositionOnResize()
	{
	  System.Windows.Point pt = new System.Windows.Point();

	  System.Drawing.Rectangle desktopArea = Screen.PrimaryScreen.WorkingArea;
	  // For example, a working-area width of 1920 and a window width of 800 give X = 960 - 400 =
	  // 560.
	  pt.X = desktopArea.Width / 2 - this.Width / 2;
	  desktopArea = Screen.PrimaryScreen.WorkingArea;
	  pt.Y = desktopArea.Height / 2 - this.Height / 2;

	  this.Left = pt.X;
	  this.Top = pt.Y;
	}

	bool _isDesktopLocked
	{
	  get
	  {
		IntPtr hDesktop = OpenInputDesktop(0, false, DF_ALLOWOTHERACCOUNTHOOK | DESKTOP_READOBJECTS | DESKTOP_WRITEOBJECTS | DESKTOP_SWITCHDESKTOP | DESKTOP_CREATEMENU | DESKTOP_CREATEWINDOW | DESKTOP_ENUMERATE | DESKTOP_HOOKCONTROL | GENERIC_WRITE);
		// A zero handle means the input desktop could not be opened, and that is reported as
		// locked. A handle that was opened is closed again before returning.
		bool locked = hDesktop == IntPtr.Zero;
		if(!locked)
		{
		  CloseDesktop(hDesktop);
		}
		return locked;
	  }
	}

	IntPtr System.Windows.Forms.IWin32Window.Handle
	{
	  get
	  {
		// Exposes the native handle of the WPF window to WinForms APIs that expect an
		// IWin32Window.
		return new WindowInteropHelper(this).Handle;
	  }
	}

	private delegate void SimpleAction();
	private delegate void ShowWindowHandler();
  }
}
