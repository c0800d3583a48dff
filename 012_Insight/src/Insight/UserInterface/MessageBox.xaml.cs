/*
 * Shows a modal dialog in the style of the system message box: the constructor chooses which
 * buttons and which icon are visible, Show opens it with ShowDialog, and each button handler
 * stores its answer in Result and closes the window, so Show returns that answer once the dialog
 * is gone.
 */
using System.Windows;

namespace Insight.UserInterface
{
	/// <summary>
	/// Interaction logic for MessageBox.xaml
	/// </summary>
	public partial class MessageBox : Window
	{
		/// <summary>
		/// Starts at the caller's default and is overwritten only by a button click, so closing the
		/// window any other way returns that default.
		/// </summary>
		internal MessageBoxResult Result { get; set; }

		public MessageBox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates a message box. Prefer the static method Show as an easier way to open a MessageBox.
		/// </summary>
		public MessageBox(Window owner, string message, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
		{
			// Owner, default result and title are set before the XAML loads; the named controls
			// used below exist only after InitializeComponent.
			this.Owner = owner;
			this.Result = defaultResult;
			this.Title = caption;
			InitializeComponent();

			// Yes and No show for YesNo and YesNoCancel, OK for OK and OKCancel, and Cancel for
			// OKCancel and YesNoCancel; for example YesNoCancel gives Yes, No and Cancel.
			this.YesButton.Visibility = ((button == MessageBoxButton.YesNo) || (button == MessageBoxButton.YesNoCancel)) ?
				Visibility.Visible : Visibility.Collapsed;

			this.NoButton.Visibility = ((button == MessageBoxButton.YesNo) || (button == MessageBoxButton.YesNoCancel)) ?
				Visibility.Visible : Visibility.Collapsed;

			this.OKButton.Visibility = (button == MessageBoxButton.OK) || (button == MessageBoxButton.OKCancel) ?
				Visibility.Visible : Visibility.Collapsed;

			this.CancelButton.Visibility = ((button == MessageBoxButton.OKCancel) || (button == MessageBoxButton.YesNoCancel)) ?
				Visibility.Visible : Visibility.Collapsed;

			// At most one image shows; any icon value other than these four, such as None, shows
			// no image.
			this.infoImage.Visibility = icon == MessageBoxImage.Information ? Visibility.Visible : Visibility.Collapsed;
			this.errorImage.Visibility = icon == MessageBoxImage.Error ? Visibility.Visible : Visibility.Collapsed;
			this.questionImage.Visibility = icon == MessageBoxImage.Question ? Visibility.Visible : Visibility.Collapsed;
			this.warningImage.Visibility = icon == MessageBoxImage.Warning ? Visibility.Visible : Visibility.Collapsed;

			Message.Text = message;
		}

		/// <summary>
		/// Displays a message box with respect to the main window
		/// </summary>
		public static MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult = MessageBoxResult.None)
		{
			// With no owner given, the dialog is owned by the application's main window.
			MessageBox msgBox = new MessageBox(Application.Current.MainWindow, message, caption, button, icon, defaultResult);
			msgBox.ShowDialog();
			return msgBox.Result;
		}

		/// <summary>
		/// Displays a message box with respect to the specified window
		/// </summary>
		public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult = MessageBoxResult.None)
		{
			MessageBox msgBox = new MessageBox(owner, message, caption, button, icon, defaultResult);
			msgBox.ShowDialog();
			return msgBox.Result;
		}

		private void YesButton_Click(object sender, RoutedEventArgs e)
		{
			Result = MessageBoxResult.Yes;
			Close();
		}

		private void NoButton_Click(object sender, RoutedEventArgs e)
		{
			Result = MessageBoxResult.No;
			Close();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			Result = MessageBoxResult.OK;
			Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Result = MessageBoxResult.Cancel;
			Close();
		}
	}
}
