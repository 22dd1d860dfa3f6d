using System;
using System.ComponentModel;
using System.Windows;

namespace DynamicVisualAcuity
{
	/// <summary>
	/// メインウインドウです。
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// ウインドウが閉じられるときに呼び出されます。
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			// The view model is disposed once the close goes ahead. Application.Current.MainWindow,
			// which its Dispose reads, is cleared before Closed.
			if (!e.Cancel)
			{
				(DataContext as IDisposable)?.Dispose();
			}
		}
	}
}
