/*
 * Presents one native experiment file to the view and keeps that file alive while it is shown. The
 * constructor takes its own counted copy of the file's shared pair and builds a result view model
 * for each result already in the file. It then hooks the file's property and collection handles,
 * so later native changes come back as PropertyChanged events and inserted results. Properties
 * read and write the native file directly; writes save the file, and their notification comes back
 * through the hooked handler. Dispose undoes this in reverse: handlers first, then results, then
 * the pair.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DynamicVisualAcuity.Core.DataModels;
using Gazette.ComponentModel;
using Gazette.Windows.Input;

namespace DynamicVisualAcuity.Core.ViewModels
{
	/// <summary>
	/// 実験ファイルを表すビューモデルです。
	/// </summary>
	public class FileViewModel : BindableBase, IDisposable
	{
		/// <summary>
		/// Supplies the save dialog for export and the personal ID editor; cleared by Dispose.
		/// </summary>
		private MainWindowViewModel _owner;
		private ObservableCollection<ResultViewModel> _results = new ObservableCollection<ResultViewModel>();
		private RelayCommand _exportCommand;
		private RelayCommand _editPersonalIdCommand;
		/// <summary>
		/// An 8-byte pair allocated by the constructor, holding the file pointer and its control
		/// block; this instance owns one of the block's counts.
		/// </summary>
		private unsafe std.EntryNode* _file;

		/// <summary>
		/// 被験者IDを取得または設定します。設定すると、ファイルに保存されます。
		/// </summary>
		public int PersonalId
		{
			get { unsafe { return Module1.GetFilePersonalId(File); } }
			// There is no OnPropertyChanged here. SetFilePersonalId raises "PersonalId" through
			// the native handler, which FileOnPropertyChanged turns into the event, and then saves
			// the file.
			set { unsafe { Module1.SetFilePersonalId(File, value); } }
		}

		/// <summary>
		/// 参考ファイルであるかどうかを取得または設定します。設定すると、ファイルに保存されます。
		/// </summary>
		public bool IsReference
		{
			get { unsafe { return Module1.IsFileReference(File); } }
			set { unsafe { Module1.SetFileReference(File, value); } }
		}

		/// <summary>
		/// 測定日時を取得します。
		/// </summary>
		public DateTime Date
		{
			// Read-only; the timestamp is set when the file is created or loaded.
			get { unsafe { return Module1.GetFileDate(File); } }
		}

		/// <summary>
		/// 測定結果を表すコレクションを取得します。
		/// </summary>
		public ObservableCollection<ResultViewModel> Results
		{
			get { return _results; }
		}

		/// <summary>
		/// エクスポートコマンドを取得します。
		/// </summary>
		public ICommand ExportCommand
		{
			get { return _exportCommand; }
		}

		/// <summary>
		/// 被験者ID編集コマンドを取得します。
		/// </summary>
		public ICommand EditPersonalIdCommand
		{
			get { return _editPersonalIdCommand; }
		}

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		internal unsafe FileViewModel(std.EntryNode* file, MainWindowViewModel owner)
		{
			// Keeps a copy of the pair of its own, as ResultViewModel does.
			_file = (std.EntryNode*)Module1.@new(8u);
			*(long*)_file = 0L;
			// Copies the file pointer and control block and adds one to the count, so the file
			// outlives its removal from the model's vector until Dispose releases this copy.
			Module1.CopyFilePair((std.NativeObject*)_file, (std.NativeObject*)file);
			_owner = owner;

			// Only the results present now are wrapped here. Later ones arrive through
			// FileOnCollectionChanged once the handler below is set.
			var results = Module1.GetFileResults(File);
			var count = (int)Module1.GetNodeVectorCount(results);

			for (var index = 0; index < count; ++index)
			{
				_results.Add(new ResultViewModel(_file, GetResultAt(index)));
			}

			// Each setter frees the handle held before, so if two view models wrap one file, only
			// the latest one hears its changes.
			Module1.SetHandler((std.NotifyBase*)File, new FilePropertyChangedEventHandler(FileOnPropertyChanged));
			Module1.SetFileCollectionHandler(File, new FileCollectionChangedEventHandler(FileOnCollectionChanged));
			_exportCommand = new RelayCommand(ExportCommandOnExecute);
			_editPersonalIdCommand = new RelayCommand(EditPersonalIdCommandOnExecute);
		}

		private unsafe MainDataModel.File* File
		{
			// The first int of the pair is the file pointer.
			get { return (MainDataModel.File*)(*(int*)_file); }
		}

		private unsafe std.NativeResult* GetResultAt(int index)
		{
			// The vector's first int is its storage start and each pair is 8 bytes, so index 2 is
			// the start plus 16. The address is only good until the vector grows, because
			// GrowVector moves its elements.
			return (std.NativeResult*)(*(int*)Module1.GetFileResults(File) + index * 8);
		}

		/// <summary>
		/// ファイルのプロパティが変化したときに呼び出されます。
		/// </summary>
		private unsafe void FileOnPropertyChanged(MainDataModel.File* sender, StringRef* propertyName)
		{
			// The native name lives only for the call, so it is read into a managed string at
			// once.
			OnPropertyChanged(Module1.ReadString(propertyName));
		}

		/// <summary>
		/// ファイルの測定結果のコレクションが変化したときに呼び出されます。
		/// </summary>
		private unsafe void FileOnCollectionChanged(MainDataModel.File* sender, MainDataModel.CollectionChangedAction action, int oldIndex, int newIndex)
		{
			// Results are only ever added to a file.
			if (action == MainDataModel.CollectionChangedAction.Add)
			{
				// AddFileResult reports the new result at count minus one, so this appends at the
				// end.
				Results.Insert(newIndex, new ResultViewModel(_file, GetResultAt(newIndex)));
			}
		}

		/// <summary>
		/// エクスポートコマンドが実行されたときに呼び出されます。
		/// </summary>
		private void ExportCommandOnExecute()
		{
			var fileName = _owner.ShowSaveFileDialog(".csv", "CSV (*.csv)|*.csv");

			// A null name skips the export.
			if (fileName != null)
			{
				unsafe
				{
					Module1.ExportFile(File, fileName);
				}
			}
		}

		/// <summary>
		/// 被験者ID編集コマンドが実行されたときに呼び出されます。
		/// </summary>
		private void EditPersonalIdCommandOnExecute()
		{
			// With a target file set, the State setter leaves privacy mode off.
			_owner.PersonalIdEditor.TargetFile = this;
			// Starting from the current ID lets the editor's digit keys append to it and Backspace
			// trim it.
			_owner.PersonalIdEditor.PersonalId = PersonalId;
			_owner.State = MainWindowState.PersonalIdEditor;
		}

		/// <summary>
		/// アンマネージ リソースの解放またはリセットに関連付けられているアプリケーション定義のタスクを実行します。
		/// </summary>
		public void Dispose()
		{
			unsafe
			{
				// A second call finds the pointer cleared and does nothing.
				if (_file == null)
				{
					return;
				}

				// The handlers go first, so no native change reaches this instance while it is
				// being torn down.
				Module1.SetHandler((std.NotifyBase*)File, null);
				Module1.SetFileCollectionHandler(File, null);

				foreach (var result in _results)
				{
					result.Dispose();
				}

				_results.Clear();

				// Gives back this instance's count, which may destroy the file, then frees the
				// 8-byte pair itself.
				Module1.ReleasePair((int*)_file);
				Module1.delete(_file, 8u);

				_file = null;
				_owner = null;
			}
		}
	}
}
