/*
 * Wraps one native measurement result for binding. The constructor makes its own 8-byte copies of
 * the given file and result pairs through CopyFilePair and CopyResultPair. Every property except
 * the two colours reads the native Result through that copy on each get. The colours are built
 * once at construction. Each pair is two 4-byte words: the pointer that File and Result read, and
 * a control-block word that Dispose releases before freeing the 8 bytes.
 */
using System;
using System.Windows.Media;
using DynamicVisualAcuity.Core.DataModels;
using Gazette.ComponentModel;

namespace DynamicVisualAcuity.Core.ViewModels
{
	/// <summary>
	/// 測定結果を表すビューモデルです。
	/// </summary>
	public class ResultViewModel : BindableBase, IDisposable
	{
		/// <summary>
		/// ランドルト環の正答向きを取得します。
		/// </summary>
		public double CorrectAngle
		{
			// Recomputed on every read from the native correct answer; nothing is cached.
			get { unsafe { return Module1.GetDirectionAngle(Module1.GetCorrectAnswer(Result)); } }
		}

		/// <summary>
		/// 回答が不明であるかどうかを取得します。
		/// </summary>
		public bool IsAnswerUnknown
		{
			// An answer of None counts as unknown. IsCorrect is then false unless the correct
			// answer is also None.
			get { unsafe { return Module1.GetAnswer(Result) == MainDataModel.LandoltRingDirection.None; } }
		}

		/// <summary>
		/// ランドルト環の回答向きを取得します。
		/// </summary>
		public double AnswerAngle
		{
			get { unsafe { return Module1.GetDirectionAngle(Module1.GetAnswer(Result)); } }
		}

		/// <summary>
		/// 正答であるかどうかを取得します。
		/// </summary>
		public bool IsCorrect
		{
			get { unsafe { return Module1.GetCorrectAnswer(Result) == Module1.GetAnswer(Result); } }
		}

		/// <summary>
		/// ジャイロの回転方向を取得します。
		/// </summary>
		public int GyroDirection
		{
			get { unsafe { return (int)Module1.GetGyroDirection(Result); } }
		}

		/// <summary>
		/// トリガー値基準方式を取得します。
		/// </summary>
		public int TriggerValueMode
		{
			get { unsafe { return (int)Module1.GetTriggerValueMode(Result); } }
		}

		/// <summary>
		/// トリガー値のしきい値を取得します。
		/// </summary>
		public double TriggerValueThreshold
		{
			get { unsafe { return Module1.GetTriggerValueThreshold(Result); } }
		}

		/// <summary>
		/// 待機時間を取得します。
		/// </summary>
		public int DelayTime
		{
			get { unsafe { return Module1.GetDelayTime(Result); } }
		}

		/// <summary>
		/// 試行間隔時間を取得します。
		/// </summary>
		public int IntervalTime
		{
			get { unsafe { return Module1.GetIntervalTime(Result); } }
		}

		/// <summary>
		/// ランドルト環のサイズを取得します。
		/// </summary>
		public double LandoltRingSize
		{
			get { unsafe { return Module1.GetLandoltRingSize(Result); } }
		}

		/// <summary>
		/// ランドルト環の太さを取得します。
		/// </summary>
		public double LandoltRingThickness
		{
			get { unsafe { return Module1.GetLandoltRingThickness(Result); } }
		}

		/// <summary>
		/// ランドルト環のギャップのサイズを取得します。
		/// </summary>
		public double LandoltRingGapSize
		{
			get { unsafe { return Module1.GetLandoltRingGapSize(Result); } }
		}

		/// <summary>
		/// ランドルト環の色の赤成分を取得します。
		/// </summary>
		public int LandoltRingColorRed
		{
			get { unsafe { return Module1.GetLandoltRingColorRed(Result); } }
		}

		/// <summary>
		/// ランドルト環の色の緑成分を取得します。
		/// </summary>
		public int LandoltRingColorGreen
		{
			get { unsafe { return Module1.GetLandoltRingColorGreen(Result); } }
		}

		/// <summary>
		/// ランドルト環の色の青成分を取得します。
		/// </summary>
		public int LandoltRingColorBlue
		{
			get { unsafe { return Module1.GetLandoltRingColorBlue(Result); } }
		}

		/// <summary>
		/// ランドルト環の色を取得します。
		/// </summary>
		public Color LandoltRingColor
		{
			get { return _landoltRingColor; }
		}

		/// <summary>
		/// 背景色の赤成分を取得します。
		/// </summary>
		public int BackgroundColorRed
		{
			get { unsafe { return Module1.GetBackgroundColorRed(Result); } }
		}

		/// <summary>
		/// 背景色の緑成分を取得します。
		/// </summary>
		public int BackgroundColorGreen
		{
			get { unsafe { return Module1.GetBackgroundColorGreen(Result); } }
		}

		/// <summary>
		/// 背景色の青成分を取得します。
		/// </summary>
		public int BackgroundColorBlue
		{
			get { unsafe { return Module1.GetBackgroundColorBlue(Result); } }
		}

		/// <summary>
		/// 背景色を取得します。
		/// </summary>
		public Color BackgroundColor
		{
			get { return _backgroundColor; }
		}

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		internal unsafe ResultViewModel(std.EntryNode* file, std.NativeResult* result)
		{
			// Allocates an 8-byte pair and zeroes both words so the copy starts empty, then copies
			// the caller's file pair into it. If the allocation returns null, _file stays null and
			// Dispose skips it.
			var nativeFile = (std.EntryNode*)Module1.@new(8u);

			if (nativeFile != null)
			{
				*(int*)nativeFile = 0;
				*((int*)nativeFile + 1) = 0;
				Module1.CopyFilePair((std.NativeObject*)nativeFile, (std.NativeObject*)file);
			}

			_file = nativeFile;

			// Same steps for the result pair. Result, and so every getter, reads through this
			// copy.
			var nativeResult = (std.NativeResult*)Module1.@new(8u);

			if (nativeResult != null)
			{
				*(int*)nativeResult = 0;
				*((int*)nativeResult + 1) = 0;
				Module1.CopyResultPair((std.NativeResultBase*)nativeResult, (std.NativeResultBase*)result);
			}

			_result = nativeResult;

			// Must run after _result is set, since the component getters read through it. Each
			// component is cast to byte, so a value outside 0 to 255 wraps; for example, 256
			// becomes 0.
			_landoltRingColor = Color.FromRgb((byte)LandoltRingColorRed, (byte)LandoltRingColorGreen, (byte)LandoltRingColorBlue);
			_backgroundColor = Color.FromRgb((byte)BackgroundColorRed, (byte)BackgroundColorGreen, (byte)BackgroundColorBlue);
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
				// アンマネージ メモリの解放
				{
					if (_file != null)
					{
						// The second word of the pair is the control block. A zero word means
						// there is nothing to release. The 8 bytes are freed either way and the
						// field is set to null, so a second Dispose does nothing.
						var controlBlock = (uint)*((int*)_file + 1);
						if (controlBlock != 0u)
							Module1.ReleaseSharedCount(controlBlock);
						Module1.delete(_file, 8u);

						_file = null;
					}

					if (_result != null)
					{
						// Same release order for the result pair: control block first, then the
						// 8-byte allocation.
						var controlBlock = (uint)*((int*)_result + 1);
						if (controlBlock != 0u)
							Module1.ReleaseSharedCount(controlBlock);
						Module1.delete(_result, 8u);

						_result = null;
					}
				}
			}
		}

		private unsafe MainDataModel.File* File
		{
			// Returns the first word of the pair as the native pointer. This is only valid while
			// _file is not null, so it must not be read after Dispose.
			get { return *(MainDataModel.File**)_file; }
		}

		private unsafe MainDataModel.Result* Result
		{
			get { return *(MainDataModel.Result**)_result; }
		}

		private unsafe std.EntryNode* _file;
		private unsafe std.NativeResult* _result;
		private Color _landoltRingColor;
		private Color _backgroundColor;
	}
}
