/*
 * Handles the main window's commands: picking a subject ID, starting a test, closing the window,
 * routing key presses by the current State, resetting on load, and saving the tester's settings on
 * close. In Viewer state a Return key press can start a test through TesterCommand, so its
 * CanExecute check (Tester.IsValid) gates both the keyboard and the button. On close, a running
 * test is cancelled first and may veto the close.
 */
using DynamicVisualAcuity.Core.DataModels;
using Gazette.Windows.Interactivity;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace DynamicVisualAcuity.Core.ViewModels
{
	public partial class MainWindowViewModel
	{
		/// <summary>
		/// 被験者ID選択コマンドが実行されたときに呼び出されます。
		/// </summary>
		private void SelectPersonalIdCommandOnExecute()
		{
			// ID and target file are cleared before the state changes because the State setter
			// turns privacy mode on only when TargetFile is null at that moment.
			PersonalIdEditor.PersonalId = 0;
			PersonalIdEditor.TargetFile = null;
			State = MainWindowState.PersonalIdEditor;
		}

		/// <summary>
		/// テストコマンドが実行されたときに呼び出されます。
		/// </summary>
		private void TesterCommandOnExecute()
		{
			State = MainWindowState.Tester;
		}

		/// <summary>
		/// コマンドの実行を評価します。
		/// </summary>
		private bool TesterCommandOnCanExecute()
		{
			return Tester.IsValid;
		}

		/// <summary>
		/// コマンドが実行されたときに呼び出されます。
		/// </summary>
		private void ExitCommandOnExecute()
		{
			var request = new WindowManagementServiceRequest();
			request.Action = WindowManagementAction.Close;
			RaiseServiceRequested(request);
		}

		/// <summary>
		/// キーが押されたときに呼び出されます。
		/// </summary>
		private void KeyDownCommandOnExecute(KeyEventArgs e)
		{
			switch (State)
			{
				case MainWindowState.Viewer:
				{
					// Return starts a test only while no text is being edited, so Enter typed into
					// a field is not taken as a command. Setting Handled stops further routing of
					// the key.
					if (!TextEditing && e.Key == Key.Return && TesterCommand.CanExecute(null))
					{
						TesterCommand.Execute(null);
						e.Handled = true;
					}
				}
				break;

				case MainWindowState.PersonalIdEditor:
				{
					PersonalIdEditor.OnKeyDown(e);
				}
				break;

				case MainWindowState.Tester:
				{
					Tester.OnKeyDown(e);
				}
				break;
			}
		}

		/// <summary>
		/// 初期化コマンドが実行されたときに呼び出されます。
		/// </summary>
		private void InitializeCommandOnExecute(RoutedEventArgs e)
		{
			// Clears the selection and ID, then opens the ID editor through the command so that
			// its CanExecute is honoured.
			SelectedFile = null;
			PersonalIdEditor.PersonalId = 0;
			if (SelectPersonalIdCommand.CanExecute(null))
				SelectPersonalIdCommand.Execute(null);
		}

		/// <summary>
		/// 終了化コマンドが実行されたときに呼び出されます。
		/// </summary>
		private void FinalizeCommandOnExecute(CancelEventArgs e)
		{
			// テスタ
			if (Tester.CancelCommand.CanExecute(null))
			{
				// If cancelling leaves the window still in Tester state, e.Cancel keeps the window
				// open and the settings are not saved. The user has to close again.
				Tester.CancelCommand.Execute(null);

				if (State == MainWindowState.Tester)
				{
					e.Cancel = true;
					return;
				}
			}

			// 設定
			unsafe
			{
				// Each current value is read from the native tester and copied into Settings, with
				// axis and trigger mode cast to int before Save stores them.
				var settings = new Settings();
				settings.GyroAxis = (int)Module1.GetTesterAxis(Tester.Tester);
				settings.TriggerValueMode = (int)Module1.GetTesterTriggerMode(Tester.Tester);
				settings.AngularVelocityThreshold = Module1.GetTesterAngularVelocityThreshold(Tester.Tester);
				settings.AngularAccelerationThreshold = Module1.GetTesterAngularAccelerationThreshold(Tester.Tester);
				settings.RandomDelayTime = Module1.IsTesterRandomDelayTime(Tester.Tester);
				settings.RandomDelayTimeMinimum = Module1.GetTesterRandomDelayTimeMinimum(Tester.Tester);
				settings.RandomDelayTimeMaximum = Module1.GetTesterRandomDelayTimeMaximum(Tester.Tester);
				settings.DelayTime = Module1.GetTesterDelayTime(Tester.Tester);
				settings.IntervalTime = Module1.GetTesterIntervalTime(Tester.Tester);
				settings.LandoltRingSize = Module1.GetTesterLandoltRingSize(Tester.Tester);
				settings.LandoltRingThickness = Module1.GetTesterLandoltRingThickness(Tester.Tester);
				settings.LandoltRingGapSize = Module1.GetTesterLandoltRingGapSize(Tester.Tester);
				settings.LandoltRingColorRed = Module1.GetTesterLandoltRingColorRed(Tester.Tester);
				settings.LandoltRingColorGreen = Module1.GetTesterLandoltRingColorGreen(Tester.Tester);
				settings.LandoltRingColorBlue = Module1.GetTesterLandoltRingColorBlue(Tester.Tester);
				settings.BackgroundColorRed = Module1.GetTesterBackgroundColorRed(Tester.Tester);
				settings.BackgroundColorGreen = Module1.GetTesterBackgroundColorGreen(Tester.Tester);
				settings.BackgroundColorBlue = Module1.GetTesterBackgroundColorBlue(Tester.Tester);

				settings.Save();
			}
		}
	}
}
