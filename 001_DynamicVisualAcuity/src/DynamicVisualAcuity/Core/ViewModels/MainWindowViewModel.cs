using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using DynamicVisualAcuity.Core.DataModels;
using Gazette.ComponentModel;
using Gazette.Windows.Input;
using Gazette.Windows.Interactivity;

namespace DynamicVisualAcuity.Core.ViewModels
{
	/// <summary>
	/// メインウインドウのビューモデルです。
	/// </summary>
	public partial class MainWindowViewModel : BindableBase, IDisposable
	{
		/// <summary>
		/// Kept only to be released with the rest on dispose; nothing else in the shown code reads
		/// it.
		/// </summary>
		private DependencyObject _dummyObject;
		/// <summary>
		/// Owned native model; Dispose releases it through Module1 and frees its 112 bytes, then
		/// sets it to null.
		/// </summary>
		private unsafe MainDataModel* _mainDataModel;
		private bool _isInDebugMode;
		private MainWindowState _state;
		private ObservableCollection<FileViewModel> _allFiles;
		private FileViewModel _selectedFile;
		private ObservableCollection<FileViewModel> _referenceFiles;
		private FileViewModel _selectedReferenceFile;
		private ObservableCollection<PersonViewModel> _people;
		private PersonalIdEditorViewModel _personalIdEditor;
		private bool _isInPrivacyMode;
		private int _personalId;
		private ObservableCollection<FileViewModel> _personalFiles;
		private FileViewModel _selectedPersonalFile;
		private TesterViewModel _tester;
		private bool _textEditing;

		private RelayCommand _selectPersonalIdCommand;
		private RelayCommand _testerCommand;
		private RelayCommand _exitCommand;
		private RelayCommand<KeyEventArgs> _keyDownCommand;
		private RelayCommand<RoutedEventArgs> _initializeCommand;
		private RelayCommand<CancelEventArgs> _finalizeCommand;

		/// <summary>
		/// デバッグモードであるかどうかを取得します。
		/// </summary>
		public bool IsInDebugMode
		{
			get { return _isInDebugMode; }
		}

		/// <summary>
		/// 状態を取得または設定します。
		/// </summary>
		public MainWindowState State
		{
			get { return _state; }
			set
			{
				if (SetProperty(ref _state, value))
				{
					// Privacy mode holds only while picking an ID for a new session, that is while
					// no existing file is the edit target.
					IsInPrivacyMode = State == MainWindowState.PersonalIdEditor && PersonalIdEditor.TargetFile == null;
				}
			}
		}

		/// <summary>
		/// すべてファイルすべてを表すコレクションを取得します。
		/// </summary>
		public ObservableCollection<FileViewModel> AllFiles
		{
			get { return _allFiles; }
		}

		/// <summary>
		/// 選択されたファイルを取得または設定します。
		/// </summary>
		public FileViewModel SelectedFile
		{
			get { return _selectedFile; }
			set
			{
				if (SetProperty(ref _selectedFile, value))
				{
					// Keeps the two sub-selections in step with the main one; SetProperty stops
					// the setters recursing once the values agree.
					SelectedReferenceFile = ReferenceFiles.Contains(SelectedFile) ? SelectedFile : null;
					SelectedPersonalFile = PersonalFiles.Contains(SelectedFile) ? SelectedFile : null;
				}
			}
		}

		/// <summary>
		/// 参考ファイルだけを表すコレクションを取得します。
		/// </summary>
		public ObservableCollection<FileViewModel> ReferenceFiles
		{
			get { return _referenceFiles; }
		}

		/// <summary>
		/// 選択されている参考ファイルを取得または設定します。
		/// </summary>
		public FileViewModel SelectedReferenceFile
		{
			get { return _selectedReferenceFile; }
			set
			{
				if (SetProperty(ref _selectedReferenceFile, value))
				{
					// A null value is not passed on, so clearing one list's selection leaves the
					// main selection as it was.
					if (SelectedReferenceFile != null)
					{
						SelectedFile = SelectedReferenceFile;
						SelectedPersonalFile = PersonalFiles.Contains(SelectedReferenceFile) ? SelectedReferenceFile : null;
					}
				}
			}
		}

		/// <summary>
		/// 被験者を表すコレクションを取得します。
		/// </summary>
		public ObservableCollection<PersonViewModel> People
		{
			get { return _people; }
		}

		/// <summary>
		/// 被験者IDエディタを取得します。
		/// </summary>
		public PersonalIdEditorViewModel PersonalIdEditor
		{
			get { return _personalIdEditor; }
		}

		/// <summary>
		/// プライバシーモードであるかどうかを取得します。
		/// </summary>
		public bool IsInPrivacyMode
		{
			get { return _isInPrivacyMode; }
			private set { SetProperty(ref _isInPrivacyMode, value); }
		}

		/// <summary>
		/// 被験者IDを取得または設定します。
		/// </summary>
		public int PersonalId
		{
			get { return _personalId; }
			set
			{
				if (SetProperty(ref _personalId, value))
				{
					// Rebuilt from AllFiles on every change of ID, in AllFiles order.
					PersonalFiles.Clear();

					var count = AllFiles.Count;

					for (var index = 0; index < count; ++index)
					{
						var file = AllFiles[index];

						if (file.PersonalId == PersonalId)
						{
							PersonalFiles.Add(file);
						}
					}

					// Selects the last matching file, or null when the subject has no files yet.
					SelectedFile = PersonalFiles.Count != 0 ? PersonalFiles[PersonalFiles.Count - 1] : null;
				}
			}
		}

		/// <summary>
		/// 個人ファイルだけを表すコレクションを取得します。
		/// </summary>
		public ObservableCollection<FileViewModel> PersonalFiles
		{
			get { return _personalFiles; }
		}

		/// <summary>
		/// 選択されている個人ファイルを取得または設定します。
		/// </summary>
		public FileViewModel SelectedPersonalFile
		{
			get { return _selectedPersonalFile; }
			set
			{
				if (SetProperty(ref _selectedPersonalFile, value))
				{
					if (SelectedPersonalFile != null)
					{
						SelectedFile = SelectedPersonalFile;
						SelectedReferenceFile = ReferenceFiles.Contains(SelectedPersonalFile) ? SelectedPersonalFile : null;
					}
				}
			}
		}

		/// <summary>
		/// テスタを取得します。
		/// </summary>
		public TesterViewModel Tester
		{
			get { return _tester; }
		}

		/// <summary>
		/// テキストを編集中であるかどうかを取得または設定します。
		/// </summary>
		public bool TextEditing
		{
			get { return _textEditing; }
			set { SetProperty(ref _textEditing, value); }
		}

		/// <summary>
		/// 被験者ID選択コマンドを取得します。
		/// </summary>
		public ICommand SelectPersonalIdCommand
		{
			get { return _selectPersonalIdCommand; }
		}

		/// <summary>
		/// テストコマンドを取得します。
		/// </summary>
		public ICommand TesterCommand
		{
			get { return _testerCommand; }
		}

		/// <summary>
		/// 終了コマンドを取得します。
		/// </summary>
		public ICommand ExitCommand
		{
			get { return _exitCommand; }
		}

		/// <summary>
		/// キー押下コマンドを取得します。
		/// </summary>
		public ICommand KeyDownCommand
		{
			get { return _keyDownCommand; }
		}

		/// <summary>
		/// 初期化コマンドを取得します。
		/// </summary>
		public ICommand InitializeCommand
		{
			get { return _initializeCommand; }
		}

		/// <summary>
		/// 終了化コマンドを取得します。
		/// </summary>
		public ICommand FinalizeCommand
		{
			get { return _finalizeCommand; }
		}

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		public MainWindowViewModel()
		{
			_dummyObject = new DependencyObject();
#if DEBUG
			_isInDebugMode = true;
#endif
			_allFiles = new ObservableCollection<FileViewModel>();
			_referenceFiles = new ObservableCollection<FileViewModel>();
			_people = new ObservableCollection<PersonViewModel>();
			_personalFiles = new ObservableCollection<FileViewModel>();
			_selectPersonalIdCommand = new RelayCommand(SelectPersonalIdCommandOnExecute);
			_testerCommand = new RelayCommand(TesterCommandOnExecute, TesterCommandOnCanExecute);
			_exitCommand = new RelayCommand(ExitCommandOnExecute);
			_keyDownCommand = new RelayCommand<KeyEventArgs>(KeyDownCommandOnExecute);
			_initializeCommand = new RelayCommand<RoutedEventArgs>(InitializeCommandOnExecute);
			_finalizeCommand = new RelayCommand<CancelEventArgs>(FinalizeCommandOnExecute);
			_personalIdEditor = new PersonalIdEditorViewModel(this);

			// The native model is made only outside the designer; Dispose checks the same.
			if (!DesignerProperties.GetIsInDesignMode(_dummyObject))
			{
				unsafe
				{
					var nativeMainDataModel = (MainDataModel*)Module1.@new(112u);
					_mainDataModel = Module1.InitializeMainDataModel(nativeMainDataModel, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"));
					Module1.SetHandler((std.NotifyBase*)MainDataModel, new MainDataModelCollectionChangedEventHandler(MainDataModelFilesOnCollectionChanged));
					AllFiles.CollectionChanged += AllFilesOnCollectionChanged;
					_tester = new TesterViewModel(Module1.GetHolderTester(Module1.GetModelTesters(MainDataModel)), this);
					Module1.LoadMainDataModel(MainDataModel);
				}
			}
		}

		/// <summary>
		/// アンマネージ リソースの解放またはリセットに関連付けられているアプリケーション定義のタスクを実行します。
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// アンマネージ メモリとマネージ メモリのリソースの解放、または予約を行います。
		/// </summary>
		/// <param name="disposing">メソッドが呼び出されたコンテキストを示します。disposing パラメーターが true の場合でマネージ メモリとアンマネージ メモリの解放が行われます。disposing パラメーターが false の場合はマネージ メモリの解放の影響を受けず、アンマネージ メモリの解放のみが行われます。</param>
		protected virtual void Dispose(bool disposing)
		{
			unsafe
			{
				if (disposing)
				{
					// In design mode the native model was never hooked up, so the handler and
					// native release steps are skipped.
					if (!DesignerProperties.GetIsInDesignMode(Application.Current.MainWindow))
					{
						AllFiles.CollectionChanged -= AllFilesOnCollectionChanged;
						// Drops the native collection hook first, so tearing down the collections
						// below raises no callbacks into a half-disposed object.
						Module1.ResetNativeDataModel((std.NativeDataModel*)MainDataModel);
					}

					using (_finalizeCommand as IDisposable) { }
					_finalizeCommand = null;
					using (_initializeCommand as IDisposable) { }
					_initializeCommand = null;
					using (_keyDownCommand as IDisposable) { }
					_keyDownCommand = null;
					using (_exitCommand as IDisposable) { }
					_exitCommand = null;
					using (_testerCommand as IDisposable) { }
					_testerCommand = null;
					using (_selectPersonalIdCommand as IDisposable) { }
					_selectPersonalIdCommand = null;
					using (_tester) { }
					_tester = null;
					_selectedPersonalFile = null;
					using (_personalFiles as IDisposable) { }
					_personalFiles = null;
					using (_personalIdEditor) { }
					_personalIdEditor = null;
					// People and AllFiles hold disposable items, so each one is disposed before
					// its list is dropped.
					for (int i = 0; i < _people.Count; i++)
					{
						if (_people[i] != null) _people[i].Dispose();
						_people[i] = null;
					}
					using (_people as IDisposable) { }
					_people = null;
					_selectedReferenceFile = null;
					using (_referenceFiles as IDisposable) { }
					_referenceFiles = null;
					_selectedFile = null;
					for (int i = 0; i < _allFiles.Count; i++)
					{
						if (_allFiles[i] != null) _allFiles[i].Dispose();
						_allFiles[i] = null;
					}
					_allFiles.Clear();
					using (_allFiles as IDisposable) { }
					_allFiles = null;
					using (_dummyObject as IDisposable) { }
					_dummyObject = null;
				}

				// アンマネージ メモリの解放
				{
					// Runs for both disposing values; a second call finds the pointer null and
					// does nothing.
					if (MainDataModel != null)
					{
						Module1.DestroyMainDataModel(MainDataModel);
						// 112 is the allocation size given to the native delete; it must match
						// the size of MainDataModel.
						Module1.delete(MainDataModel, 112u);

						_mainDataModel = null;
					}
				}
			}
		}
	}
}
