/*
 * Declares native-layout types for the data model and the callbacks that report changes to them.
 * The nested structs have a fixed byte size but no managed fields, so managed code holds them only
 * through pointers, as the five delegates do. Property-change callbacks pass the sender and a
 * pointer to the property name. Collection-change callbacks pass the sender, an Add, Remove or
 * Clear action, and old and new indices.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DynamicVisualAcuity.Core.DataModels;

internal unsafe delegate void CapturePropertyChangedEventHandler(MainDataModel.Tester* sender, StringRef* propertyName);
internal unsafe delegate void FileCollectionChangedEventHandler(MainDataModel.File* sender, MainDataModel.CollectionChangedAction action, int oldIndex, int newIndex);
internal unsafe delegate void FilePropertyChangedEventHandler(MainDataModel.File* sender, StringRef* propertyName);
internal unsafe delegate void MainDataModelCollectionChangedEventHandler(MainDataModel* sender, MainDataModel.CollectionChangedAction action, int oldIndex, int newIndex);
internal unsafe delegate void MainDataModelPropertyChangedEventHandler(MainDataModel* sender, StringRef* propertyName);

namespace DynamicVisualAcuity.Core.DataModels
{
	/// <summary>
	/// The native data model: the data folder, its experiment files and the tester. All logic is
	/// in Module1, reading fixed offsets.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 112)]
	internal struct MainDataModel
	{
		[NativeCppClass]
		[StructLayout(LayoutKind.Sequential, Size = 192)]
		internal struct File
		{
		}

		[NativeCppClass]
		[StructLayout(LayoutKind.Sequential, Size = 320)]
		internal struct Tester
		{
		}

		[NativeCppClass]
		[StructLayout(LayoutKind.Sequential, Size = 80)]
		internal struct Result
		{
		}

		/// <summary>
		/// Number-pad order: each value is the digit of its key.
		/// </summary>
		internal enum LandoltRingDirection
		{
			/// <summary>
			/// For example, Up = 8 and Down = 2 sit above and below None = 5, the centre key.
			/// </summary>
			LowerLeft = 1, Down, LowerRight, Left, None, Right, UpperLeft, Up, UpperRight
		}

		internal enum GyroAxis
		{
			X, Y, Z
		}

		internal enum GyroDirection
		{
			/// <summary>
			/// None is 0, so an unset field defaults to it.
			/// </summary>
			None, Positive, Negative
		}

		internal enum TriggerValueMode
		{
			AngularVelocity, AngularAcceleration
		}

		internal enum CollectionChangedAction
		{
			Add, Remove, Clear
		}
	}

	public enum TesterState
	{
		Standby, Delay, Idle, ShowingLandoltRing, WaitingForAnswer, Finished
	}
}
