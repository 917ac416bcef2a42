using zennoren.BaseClasses.TreeEvents;

namespace zennoren.Info
{
/// <summary> коды сообщений для передачи между компонентами ZennoRen </summary>
  public enum ZennoRenMessageCode
  {
    /// <summary>
    /// Starts at 0x1000 so these codes do not overlap lower base codes. Members after it number on
    /// from there, so add new codes only at the end.
    /// </summary>
    First = 0x1000,
    /// <summary> окончено формирование текста документа </summary>
    REPORT_CREATION_FINISHED,		// MessageArgs2 = (ReportGeneratorParameters, bool isSucceded)
		/// <summary>
		/// Stores an object id so it can be pasted later.
		/// </summary>
		SAVE_OBJECTID_FOR_PASTE,
		EYESHOTVIEWPORTLAYOUT_INVALIDATE, 
		EYESHOTVIEWPORTLAYOUT_GRID_CHANGE, 
		EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, 
		EYESHOTVIEWPORTLAYOUT_REGEN_FIELDPOINTS, 
		/// <summary> обновить состояние видов 2D3D во всех окнах с видами 2D3D  </summary>
		EYESHOTVIEWPORTLAYOUT_UPDATE_2D3D_VIEW, // (bool)
		/// <summary> обновить выделенные объекты во всех окнах с видами 2D3D </summary>
		EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY, 
		/// <summary> установить камеру так, чтобы выделенный объект попал в центр видимой области </summary>
		EYESHOTVIEWPORTLAYOUT_LOOK_AT_ENTITY,	// for all documents	
		/// <summary>
		/// Makes an object current and brings the tree view selection in line with it.
		/// </summary>
		SET_CURRENT_OBJECT_CORRECT_TREE_VIEW,
		/// <summary> remove the temporary (preview) entities from the 2D3D views </summary>
		DELETE_TEMP_ENTITY,
		/// <summary> the temporary (preview) entities were removed </summary>
		TEMP_ENTITY_DELETED,
		/// <summary> the program's options stored in the config were changed </summary>
		GLOBAL_APP_OPTIONS_UPDATED,
	}
}
