/*
 * Keeps the managed file lists in step with the native model. Native collection-change callbacks
 * edit AllFiles. AllFiles' own CollectionChanged then passes each added or removed FileViewModel
 * on to PersonalFiles, ReferenceFiles and the People groups. It also watches IsReference to move a
 * file into or out of ReferenceFiles. A removed file is unhooked and disposed here, and a person
 * left with no files is removed and disposed.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using DynamicVisualAcuity.Core.DataModels;

namespace DynamicVisualAcuity.Core.ViewModels
{
	public partial class MainWindowViewModel
	{
		/// <summary>
		/// メインとなるデータモデルのネイティブなインスタンスを取得します。
		/// </summary>
		private unsafe MainDataModel* MainDataModel
		{
			get { return _mainDataModel; }
		}

		/// <summary>
		/// 実験ファイルのコレクションから項目が追加または削除された時に呼び出されます。
		/// </summary>
		private unsafe void MainDataModelFilesOnCollectionChanged(MainDataModel* sender, MainDataModel.CollectionChangedAction action, int oldIndex, int newIndex)
		{
			switch (action)
			{
				case DataModels.MainDataModel.CollectionChangedAction.Add:
				{
					var entries = Module1.GetModelEntries(MainDataModel);
					// Dereferences the entries pointer to reach the native entry array and steps
					// newIndex entries into it, so AllFiles index n wraps native entry n. For
					// example, newIndex 2 gives the third entry.
					var nativeFile = *(std.EntryNode**)entries + newIndex;
					AllFiles.Insert(newIndex, new FileViewModel(nativeFile, this));
				}
				break;

				case DataModels.MainDataModel.CollectionChangedAction.Remove:
				{
					AllFiles.RemoveAt(oldIndex);
				}
				break;

				case DataModels.MainDataModel.CollectionChangedAction.Clear:
				{
					// Removes from the end one at a time instead of calling Clear. Each removal
					// raises a Remove event carrying OldItems, so every file is unhooked and
					// disposed. Clear would raise Reset, which AllFilesOnCollectionChanged does
					// not handle.
					if (AllFiles.Count != 0)
					{
						do
						{
							AllFiles.RemoveAt(AllFiles.Count - 1);
						}
						while (AllFiles.Count != 0);
					}
				}
				break;
			}
		}

		/// <summary>
		/// ファイルのコレクションが変化したときに呼び出されます。
		/// </summary>
		private void AllFilesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				{
					var count = e.NewItems.Count;

					for (var i = 0; i < count; ++i)
					{
						var file = e.NewItems[i] as FileViewModel;

						if (file != null)
						{
							OnFileAdded(file);
						}
					}
				}
				break;

				case NotifyCollectionChangedAction.Remove:
				{
					var count = e.OldItems.Count;

					for (var i = 0; i < count; ++i)
					{
						var file = e.OldItems[i] as FileViewModel;

						if (file != null)
						{
							OnFileRemoved(file);
						}
					}
				}
				break;

				case NotifyCollectionChangedAction.Replace:
				{
					// A replace is treated as removing the old items, then adding the new ones, in
					// that order.
					var oldCount = e.OldItems.Count;

					for (var i = 0; i < oldCount; ++i)
					{
						var file = e.OldItems[i] as FileViewModel;

						if (file != null)
						{
							OnFileRemoved(file);
						}
					}

					var newCount = e.NewItems.Count;

					for (var i = 0; i < newCount; ++i)
					{
						var file = e.NewItems[i] as FileViewModel;

						if (file != null)
						{
							OnFileAdded(file);
						}
					}
				}
				break;
			}
		}

		/// <summary>
		/// 実験ファイルが追加された時に呼び出されます。
		/// </summary>
		private void OnFileAdded(FileViewModel file)
		{
			file.PropertyChanged += FileOnPropertyChanged;

			// 被験者ID
			if (PersonalId == file.PersonalId)
			{
				PersonalFiles.Add(file);
			}

			// 参照ファイル
			if (file.IsReference)
			{
				ReferenceFiles.Add(file);
			}

			// 被験者
			PersonViewModel target = null;
			// Linear search for the group with this ID. The first file seen for an ID creates its
			// PersonViewModel.
			var count = People.Count;

			for (var index = 0; index < count; ++index)
			{
				var person = People[index];

				if (person.Id == file.PersonalId)
				{
					target = person;
					break;
				}
			}

			if (target != null)
			{
				target.AddFile(file);
			}
			else
			{
				target = new PersonViewModel(file.PersonalId);
				target.AddFile(file);
				People.Add(target);
			}
		}

		/// <summary>
		/// 実験ファイルが削除された時に呼び出されます。
		/// </summary>
		private void OnFileRemoved(FileViewModel file)
		{
			// 被験者ID
			if (PersonalFiles.Contains(file))
				PersonalFiles.Remove(file);

			// 参照ファイル
			if (ReferenceFiles.Contains(file))
				ReferenceFiles.Remove(file);

			// 被験者
			PersonViewModel target = null;
			var count = People.Count;

			for (var index = 0; index < count; ++index)
			{
				var person = People[index];

				if (person.Id == file.PersonalId)
				{
					target = person;
					break;
				}
			}

			// A person is removed and disposed once its last file is gone, so People never keeps
			// an empty group.
			if (target != null)
			{
				target.RemoveFile(file);
				if (target.IsEmpty)
				{
					People.Remove(target);
					target.Dispose();
				}
			}

			// The handler is unhooked before disposal so a late property change cannot reach it.
			// The empty using block only disposes the file.
			file.PropertyChanged -= FileOnPropertyChanged;
			using (file) { }
		}

		/// <summary>
		/// ファイルのプロパティが変化した時に発生します。
		/// </summary>
		private void FileOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var file = sender as FileViewModel;

			// Only IsReference changes are acted on. The Contains checks keep a file from being
			// added twice or removed when absent.
			if (file != null && e.PropertyName == "IsReference")
			{
				if (file.IsReference)
				{
					if (!ReferenceFiles.Contains(file))
						ReferenceFiles.Add(file);
				}
				else
				{
					if (ReferenceFiles.Contains(file))
						ReferenceFiles.Remove(file);
				}
			}
		}
	}
}
