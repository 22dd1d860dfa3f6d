/*
 * Binds the view to the native tester, reading and writing each setting straight through to it.
 * The constructor loads the saved settings into the tester through the setters, then hooks the
 * tester's handler. Tester notifications arrive on another thread; they are read there and
 * replayed on the UI thread, where they update State, Value and the ring angle, and send the
 * window back to the viewer when a test finishes. Key presses start, finish, answer or cancel a
 * test. Dispose unhooks the handler and clears the owner, so late notifications do nothing.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DynamicVisualAcuity.Core.DataModels;
using Gazette.ComponentModel;
using Gazette.Windows.Input;

namespace DynamicVisualAcuity.Core.ViewModels
{
	/// <summary>
	/// テスタのビューモデルです。
	/// </summary>
	public class TesterViewModel : BindableBase, IDisposable
	{
		private MainWindowViewModel _owner;
		/// <summary>
		/// Captured in the constructor, so the instance must be created on the UI thread for
		/// notifications to reach that thread.
		/// </summary>
		private Dispatcher _dispatcher;
		private TesterState _state;
		/// <summary>
		/// A copy of the tester's value made on the UI thread; the getter never calls into the
		/// native tester.
		/// </summary>
		private double _value;
		private RelayCommand _cancelCommand;
		private unsafe MainDataModel.Tester* _tester;

		/// <summary>
		/// テスタのネイティブなインスタンスを取得します。
		/// </summary>
		internal unsafe MainDataModel.Tester* Tester
		{
			get { return _tester; }
		}

		/// <summary>
		/// ジャイロセンサーが使えるかどうかを取得します。
		/// </summary>
		public bool IsValid
		{
			// Read anew on each get, with no change notification of its own.
			get { unsafe { return Module1.IsTesterActive(Tester); } }
		}

		/// <summary>
		/// テストの状態を取得します。
		/// </summary>
		public TesterState State
		{
			get { return _state; }
			// Set only from the replayed tester notifications.
			private set { SetProperty(ref _state, value); }
		}

		/// <summary>
		/// ランドルト環の向きを取得します。
		/// </summary>
		public double LandoltRingAngle
		{
			// Has no setter; it is announced again each time the state changes.
			get { unsafe { return Module1.GetDirectionAngle(Module1.GetTesterCurrentDirection(Tester)); } }
		}

		/// <summary>
		/// 現在のトリガー値を取得します。
		/// </summary>
		public double Value
		{
			get { return _value; }
		}

		/// <summary>
		/// ジャイロの軸を取得または設定します。
		/// </summary>
		public int GyroAxis
		{
			// Exposed as int for binding; the value is cast to and from the native enum.
			get { unsafe { return (int)Module1.GetTesterAxis(Tester); } }
			set
			{
				unsafe { Module1.SetTesterGyroAxis(Tester, (MainDataModel.GyroAxis)value); }
				// Each setter notifies after the native write, so a binding reads back the value
				// the tester stored.
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// トリガー値基準方式を取得または設定します。
		/// </summary>
		public int TriggerValueMode
		{
			get { unsafe { return (int)Module1.GetTesterTriggerMode(Tester); } }
			set
			{
				unsafe { Module1.SetTesterTriggerValueMode(Tester, (MainDataModel.TriggerValueMode)value); }
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// 角速度のしきい値を取得または設定します。
		/// </summary>
		public double AngularVelocityThreshold
		{
			get { unsafe { return Module1.GetTesterAngularVelocityThreshold(Tester); } }
			set
			{
				unsafe { Module1.SetTesterAngularVelocityThreshold(Tester, value); }
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// 角加速度のしきい値を取得または設定します。
		/// </summary>
		public double AngularAccelerationThreshold
		{
			get { unsafe { return Module1.GetTesterAngularAccelerationThreshold(Tester); } }
			set
			{
				unsafe { Module1.SetTesterAngularAccelerationThreshold(Tester, value); }
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// 待機時間をランダムにするかどうかを取得または設定します。
		/// </summary>
		public bool RandomDelayTime
		{
			get { unsafe { return Module1.IsTesterRandomDelayTime(Tester); } }
			set
			{
				unsafe { Module1.SetTesterRandomDelayTime(Tester, value); }
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// ランダムな待機時間の最小値を取得または設定します。
		/// </summary>
		public int RandomDelayTimeMinimum
		{
			get { unsafe { return Module1.GetTesterRandomDelayTimeMinimum(Tester); } }
			set
			{
				unsafe { Module1.SetTesterRandomDelayTimeMinimum(Tester, value); }
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// ランダムな待機時間の最大値を取得または設定します。
		/// </summary>
		public int RandomDelayTimeMaximum
		{
			get { unsafe { return Module1.GetTesterRandomDelayTimeMaximum(Tester); } }
			set
			{
				unsafe { Module1.SetTesterRandomDelayTimeMaximum(Tester, value); }
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// 待機時間を取得または設定します。
		/// </summary>
		public int DelayTime
		{
			get { unsafe { return Module1.GetTesterDelayTime(Tester); } }
			set
			{
				unsafe { Module1.SetTesterDelayTime(Tester, value); }
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// 試行間隔時間を取得または設定します。
		/// </summary>
		public int IntervalTime
		{
			get { unsafe { return Module1.GetTesterIntervalTime(Tester); } }
			set
			{
				unsafe { Module1.SetTesterIntervalTime(Tester, value); }
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// ランドルト環のサイズを取得または設定します。
		/// </summary>
		public double LandoltRingSize
		{
			get { unsafe { return Module1.GetTesterLandoltRingSize(Tester); } }
			set
			{
				unsafe { Module1.SetTesterLandoltRingSize(Tester, value); }
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// ランドルト環の太さを取得または設定します。
		/// </summary>
		public double LandoltRingThickness
		{
			get { unsafe { return Module1.GetTesterLandoltRingThickness(Tester); } }
			set
			{
				unsafe { Module1.SetTesterLandoltRingThickness(Tester, value); }
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// ランドルト環のギャップのサイズを取得または設定します。
		/// </summary>
		public double LandoltRingGapSize
		{
			get { unsafe { return Module1.GetTesterLandoltRingGapSize(Tester); } }
			set
			{
				unsafe { Module1.SetTesterLandoltRingGapSize(Tester, value); }
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// ランドルト環の色の赤成分を取得または設定します。
		/// </summary>
		public int LandoltRingColorRed
		{
			get { unsafe { return Module1.GetTesterLandoltRingColorRed(Tester); } }
			set
			{
				unsafe { Module1.SetTesterLandoltRingColorRed(Tester, value); }
				OnPropertyChanged();
				// The combined color is derived from the three components, so it is announced
				// again with each one.
				OnPropertyChanged("LandoltRingColor");
			}
		}

		/// <summary>
		/// ランドルト環の色の緑成分を取得または設定します。
		/// </summary>
		public int LandoltRingColorGreen
		{
			get { unsafe { return Module1.GetTesterLandoltRingColorGreen(Tester); } }
			set
			{
				unsafe { Module1.SetTesterLandoltRingColorGreen(Tester, value); }
				OnPropertyChanged();
				OnPropertyChanged("LandoltRingColor");
			}
		}

		/// <summary>
		/// ランドルト環の色の青成分を取得または設定します。
		/// </summary>
		public int LandoltRingColorBlue
		{
			get { unsafe { return Module1.GetTesterLandoltRingColorBlue(Tester); } }
			set
			{
				unsafe { Module1.SetTesterLandoltRingColorBlue(Tester, value); }
				OnPropertyChanged();
				OnPropertyChanged("LandoltRingColor");
			}
		}

		/// <summary>
		/// 背景色の赤成分を取得または設定します。
		/// </summary>
		public int BackgroundColorRed
		{
			get { unsafe { return Module1.GetTesterBackgroundColorRed(Tester); } }
			set
			{
				unsafe { Module1.SetTesterBackgroundColorRed(Tester, value); }
				OnPropertyChanged();
				OnPropertyChanged("BackgroundColor");
			}
		}

		/// <summary>
		/// 背景色の緑成分を取得または設定します。
		/// </summary>
		public int BackgroundColorGreen
		{
			get { unsafe { return Module1.GetTesterBackgroundColorGreen(Tester); } }
			set
			{
				unsafe { Module1.SetTesterBackgroundColorGreen(Tester, value); }
				OnPropertyChanged();
				OnPropertyChanged("BackgroundColor");
			}
		}

		/// <summary>
		/// 背景色の青成分を取得または設定します。
		/// </summary>
		public int BackgroundColorBlue
		{
			get { unsafe { return Module1.GetTesterBackgroundColorBlue(Tester); } }
			set
			{
				unsafe { Module1.SetTesterBackgroundColorBlue(Tester, value); }
				OnPropertyChanged();
				OnPropertyChanged("BackgroundColor");
			}
		}

		/// <summary>
		/// ランドルト環の色を取得します。
		/// </summary>
		public Color LandoltRingColor
		{
			// Each component is cast to byte, so values outside 0 to 255 wrap: 256 gives 0 and 300
			// gives 44.
			get { return Color.FromRgb((byte)LandoltRingColorRed, (byte)LandoltRingColorGreen, (byte)LandoltRingColorBlue); }
		}

		/// <summary>
		/// 背景色を取得します。
		/// </summary>
		public Color BackgroundColor
		{
			get { return Color.FromRgb((byte)BackgroundColorRed, (byte)BackgroundColorGreen, (byte)BackgroundColorBlue); }
		}

		/// <summary>
		/// 中止コマンドを取得します。
		/// </summary>
		public ICommand CancelCommand
		{
			get { return _cancelCommand; }
		}

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		internal unsafe TesterViewModel(MainDataModel.Tester* tester, MainWindowViewModel owner)
		{
			_tester = tester;
			_owner = owner;
			_dispatcher = Dispatcher.CurrentDispatcher;
			// CanExecute follows the owner's state, not the tester's.
			_cancelCommand = new RelayCommand(CancelCommandOnExecute, CancelCommandOnCanExecute);

			// The settings saved by FinalizeCommandOnExecute are loaded back here.
			var settings = new Settings();
			// Each assignment goes through its setter, so it reaches the tester and raises
			// PropertyChanged.
			GyroAxis = settings.GyroAxis;
			TriggerValueMode = settings.TriggerValueMode;
			AngularVelocityThreshold = settings.AngularVelocityThreshold;
			AngularAccelerationThreshold = settings.AngularAccelerationThreshold;
			RandomDelayTime = settings.RandomDelayTime;
			RandomDelayTimeMinimum = settings.RandomDelayTimeMinimum;
			RandomDelayTimeMaximum = settings.RandomDelayTimeMaximum;
			DelayTime = settings.DelayTime;
			IntervalTime = settings.IntervalTime;
			LandoltRingSize = settings.LandoltRingSize;
			LandoltRingThickness = settings.LandoltRingThickness;
			LandoltRingGapSize = settings.LandoltRingGapSize;
			LandoltRingColorRed = settings.LandoltRingColorRed;
			LandoltRingColorGreen = settings.LandoltRingColorGreen;
			LandoltRingColorBlue = settings.LandoltRingColorBlue;
			BackgroundColorRed = settings.BackgroundColorRed;
			BackgroundColorGreen = settings.BackgroundColorGreen;
			BackgroundColorBlue = settings.BackgroundColorBlue;

			// Hooked after the settings are applied; it replaces any handler the tester held
			// before.
			Module1.SetHandler((std.NotifyBase*)Tester, new CapturePropertyChangedEventHandler(TesterOnPropertyChanged));
		}

		/// <summary>
		/// テスタのプロパティが変化したときに呼び出されます。
		/// </summary>
		private unsafe void TesterOnPropertyChanged(MainDataModel.Tester* sender, StringRef* propertyName)
		{
			// Runs on the gyro thread inside the tester's lock, so the values are read here and
			// handed to the UI thread.
			var name = Module1.ReadString(propertyName);
			// State and value are taken now, on this thread, and captured for the UI thread.
			var state = Module1.GetTesterState(sender);
			var value = Module1.GetTesterValue(sender);

			// BeginInvoke queues the update and returns at once, so the update can run after
			// Dispose.
			_dispatcher.BeginInvoke(new Action(() =>
			{
				// Nothing is left to update once disposed.
				if (_owner == null)
				{
					return;
				}

				// A value change updates only Value; every other name refreshes the state and the
				// ring angle.
				if (name == "Value")
				{
					_value = value;
					OnPropertyChanged(nameof(Value));
					return;
				}

				State = state;
				OnPropertyChanged(nameof(LandoltRingAngle));

				if (state == TesterState.Finished)
				{
					// A finished test returns the window to the viewer.
					_owner.State = MainWindowState.Viewer;
				}
			}));
		}

		/// <summary>
		/// キーが押されたときに呼び出されます。
		/// </summary>
		internal void OnKeyDown(KeyEventArgs e)
		{
			unsafe
			{
				var state = Module1.GetTesterState(Tester);
				// Running means any state other than Standby and Finished.
				var running = state != TesterState.Standby && state != TesterState.Finished;

				if (e.Key == Key.Escape)
				{
					// Escape goes through the command, so its owner-state check applies.
					if (CancelCommand.CanExecute(null))
						CancelCommand.Execute(null);
				}
				else if (e.Key == Key.Return)
				{
					// Return finishes a running test; otherwise it starts one for the owner's
					// current subject ID.
					if (running)
						Module1.FinishTest(Tester);
					else
						Module1.StartTest(Tester, _owner.PersonalId);
				}
				else if (state == TesterState.WaitingForAnswer && e.Key >= Key.NumPad1 && e.Key <= Key.NumPad9)
				{
					// The number pad digit is the direction; 5 is None, an unknown answer.
					Module1.AnswerTest(Tester, (MainDataModel.LandoltRingDirection)(e.Key - Key.NumPad0));
				}
				else
				{
					// Other keys stay unhandled, as do number pad keys pressed outside the wait
					// for an answer.
					return;
				}

				e.Handled = true;
			}
		}

		/// <summary>
		/// 中止コマンドが実行されたときに呼び出されます。
		/// </summary>
		private void CancelCommandOnExecute()
		{
			unsafe
			{
				var state = Module1.GetTesterState(Tester);

				// A running test is cancelled only after the user agrees.
				if (state != TesterState.Standby && state != TesterState.Finished)
				{
					// Declining the prompt leaves the test running and the window as it is.
					if (!_owner.ShowMessageBox("テストを中止しますか？", "確認"))
					{
						return;
					}

					Module1.CancelTest(Tester);
				}
			}

			// Reached at once, without a prompt, when no test is running.
			_owner.State = MainWindowState.Viewer;
		}

		/// <summary>
		/// コマンドの実行を評価します。
		/// </summary>
		private bool CancelCommandOnCanExecute()
		{
			// Gates both the command's bound control and the Escape key.
			return _owner.State == MainWindowState.Tester;
		}

		/// <summary>
		/// アンマネージ リソースの解放またはリセットに関連付けられているアプリケーション定義のタスクを実行します。
		/// </summary>
		public void Dispose()
		{
			unsafe
			{
				// The tester itself belongs to the native model, which frees it.
				if (_tester != null)
				{
					// Clears the handler held in the tester; the tester itself stays with the
					// native model.
					Module1.SetHandler((std.NotifyBase*)_tester, null);
					_tester = null;
				}
			}

			// Queued notifications check this and return.
			_owner = null;
		}
	}
}
