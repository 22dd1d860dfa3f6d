using DynamicVisualAcuity.Core.DataModels;

/// <summary>
/// Unsafe pointer callbacks: each passes the raw sender and property name, so handlers must not
/// keep either pointer beyond the call.
/// </summary>
internal unsafe delegate void CapturePropertyChangedEventHandler(MainDataModel.Tester* sender, StringRef* propertyName);
internal unsafe delegate void FileCollectionChangedEventHandler(MainDataModel.File* sender, MainDataModel.CollectionChangedAction action, int oldIndex, int newIndex);
internal unsafe delegate void FilePropertyChangedEventHandler(MainDataModel.File* sender, StringRef* propertyName);
/// <summary>
/// Collection handlers receive both old and new indices for a change.
/// </summary>
internal unsafe delegate void MainDataModelCollectionChangedEventHandler(MainDataModel* sender, MainDataModel.CollectionChangedAction action, int oldIndex, int newIndex);
internal unsafe delegate void MainDataModelPropertyChangedEventHandler(MainDataModel* sender, StringRef* propertyName);

namespace DynamicVisualAcuity.Core.DataModels
{
	/// <summary>
	/// Order of states follows declaration; numeric values shift if reordered.
	/// </summary>
	public enum TesterState
	{
		Standby, Delay, Idle, ShowingLandoltRing, WaitingForAnswer, Finished
	}
}
