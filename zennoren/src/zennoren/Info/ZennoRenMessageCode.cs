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
		/// <summary> draw the chart of the argument for the report and save its image (CReportGenerator -> CObjectReportView) </summary>
		SAVE_CHART,
		/// <summary> draw the event-tree diagram of the argument incident for the report and save its image </summary>
		SAVE_DIAGRAM,
		/// <summary> deselect the graphic instrument whose type name is the argument </summary>
		INSTRUMENT_DESELECT,
		/// <summary> a graphic instrument was deactivated </summary>
		INSTRUMENT_DEACTIVATED,
		/// <summary> a calculation or a placement that changes the results ended (AddLoadingInstrument) </summary>
		CALCULATION_FINISHED,
		/// <summary> a property editor could not take the typed value and asks for the focus on its property (argument: the property) </summary>
		PROPERTY_EDITOR_NEEDS_FOCUS,
		/// <summary> the argument list gets the tree node to select when the deleted cursor object goes (DeleteObjectExecutor) </summary>
		GET_NEXT_BROWSE_TREE_CURSOR_OBJECT_WHEN_CURSOR_IS_DELETED,
		/// <summary> hide the description labels of all objects (before a calculation or a report) </summary>
		HIDE_ALL_OBJECTS_DESCRIPTIONS,
		/// <summary> check that the project's substances are in the substance databases and offer to copy the missing ones (CopySubstanceToDBExecutor; to be sent after a project is opened) </summary>
		CHECK_EXISTANCE_OF_SUBSTANCE_IN_PROJECT_AND_DB,
		/// <summary> cancel the running long operation (the progress window's Cancel sends it; ReportCreateExecutor stops the report) </summary>
		CANCEL_CURRENT_OPERATION,
	}
}
