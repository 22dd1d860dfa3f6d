/*
 * Edits a subject ID by key presses: digits append, Backspace drops the last digit, Return applies
 * the ID and Escape discards it. Both Return and Escape send the owner back to the viewer. On
 * Return the ID goes to the target file when one is set, which saves that file; otherwise it goes
 * to the owner as the ID for the next test. Keys it does not use are left unhandled.
 */
using System;
using System.Windows.Input;
using Gazette.ComponentModel;

namespace DynamicVisualAcuity.Core.ViewModels
{
	/// <summary>
	/// 被験者IDエディタのビューモデルです。
	/// </summary>
	public class PersonalIdEditorViewModel : BindableBase, IDisposable
	{
		private MainWindowViewModel _owner;
		private int _personalId;
		private FileViewModel _targetFile;

		/// <summary>
		/// 入力中の被験者IDを取得または設定します。
		/// </summary>
		public int PersonalId
		{
			get { return _personalId; }
			set { SetProperty(ref _personalId, value); }
		}

		/// <summary>
		/// 被験者IDを変更するファイルを取得または設定します。null のときは新しいテストの被験者IDを選びます。
		/// </summary>
		public FileViewModel TargetFile
		{
			get { return _targetFile; }
			set { SetProperty(ref _targetFile, value); }
		}

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		public PersonalIdEditorViewModel(MainWindowViewModel owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// キーが押されたときに呼び出されます。
		/// </summary>
		internal void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key >= Key.D0 && e.Key <= Key.D9)
			{
				// Appends a digit: 12 followed by 3 gives 123.
				PersonalId = PersonalId * 10 + (e.Key - Key.D0);
			}
			else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
			{
				PersonalId = PersonalId * 10 + (e.Key - Key.NumPad0);
			}
			else if (e.Key == Key.Back)
			{
				// Integer division drops the last digit: 123 becomes 12, and 5 becomes 0.
				PersonalId /= 10;
			}
			else if (e.Key == Key.Return)
			{
				// An empty ID is not applied, and the editor stays open.
				if (PersonalId == 0)
				{
					return;
				}

				if (TargetFile != null)
				{
					TargetFile.PersonalId = PersonalId;
				}
				else
				{
					_owner.PersonalId = PersonalId;
				}

				_owner.State = MainWindowState.Viewer;
			}
			else if (e.Key == Key.Escape)
			{
				_owner.State = MainWindowState.Viewer;
			}
			else
			{
				// Leaves e.Handled unset, so the key goes on to other handlers.
				return;
			}

			e.Handled = true;
		}

		/// <summary>
		/// アンマネージ リソースの解放またはリセットに関連付けられているアプリケーション定義のタスクを実行します。
		/// </summary>
		public void Dispose()
		{
			_targetFile = null;
			_owner = null;
		}
	}
}
