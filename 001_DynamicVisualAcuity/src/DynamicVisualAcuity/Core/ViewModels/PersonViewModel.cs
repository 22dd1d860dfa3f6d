using System;
using System.Collections.ObjectModel;
using Gazette.ComponentModel;

namespace DynamicVisualAcuity.Core.ViewModels
{
	/// <summary>
	/// 被験者を表すビューモデルです。
	/// </summary>
	public class PersonViewModel : BindableBase, IDisposable
	{
		private readonly int _id;
		private ObservableCollection<FileViewModel> _files = new ObservableCollection<FileViewModel>();

		/// <summary>
		/// 被験者IDを取得します。
		/// </summary>
		public int Id
		{
			get { return _id; }
		}

		/// <summary>
		/// 被験者の実験ファイルを表すコレクションを取得します。
		/// </summary>
		public ObservableCollection<FileViewModel> Files
		{
			get { return _files; }
		}

		/// <summary>
		/// 実験ファイルがないかどうかを取得します。
		/// </summary>
		public bool IsEmpty
		{
			get { return Files.Count == 0; }
		}

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		public PersonViewModel(int id)
		{
			_id = id;
		}

		/// <summary>
		/// 実験ファイルを追加します。
		/// </summary>
		public void AddFile(FileViewModel file)
		{
			Files.Add(file);
		}

		/// <summary>
		/// 実験ファイルを削除します。
		/// </summary>
		public void RemoveFile(FileViewModel file)
		{
			Files.Remove(file);
		}

		/// <summary>
		/// アンマネージ リソースの解放またはリセットに関連付けられているアプリケーション定義のタスクを実行します。
		/// </summary>
		public void Dispose()
		{
			// The files belong to the main view model, which disposes them.
			_files = null;
		}
	}
}
