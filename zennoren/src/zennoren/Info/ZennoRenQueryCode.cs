using zennoren.BaseClasses.TreeEvents;

namespace zennoren.Info
{
  public enum ZennoRenQueryCode
  {
    /// <summary>
    /// Starts at 0x1000 like the message codes, and the values after it follow their order, so
    /// append new codes just before Last.
    /// </summary>
    First = 0x1000,

		/// <summary>
		/// Arguments, a file path and a flag, are handled by the model editor document.
		/// </summary>
		CREATE_REPORT,					// MessageArgs2 = (string outFilePath, bool opt = true/false)						- ZennoRenModelEditor\ZennoRenModelEditorDocument
    CREATE_REPORT_TITLEPAGE,
    CREATE_REPORT_PREVIEW,
    CREATE_OBJECT_TREE_CONTEXT_MENU,
    VALIDATE_PEOPLE_DISTRIBUTION_OBJECTS,
    VALIDATE_LIQUIFIED_GAS_TEMPERATURE,
		VALIDATE_SUBSTANCES_IN_APPARATELINES,
		CHECK_IS_MODEL_CORRECT,
		CHECK_IS_NEW_OBJECT_CORRECT,
    CHECK_IS_PEOPLE_DISTRIBUTIONS_CORRECT,
		CHECK_DEFAULT_OBJECTS,
		SHOW_REPORT_SETTINGS_DIALOG,
		UPDATE_CALCULATION,
		UPDATE_PEOPLE_CALCULATION_ONLY,
		ADDEVENTSTREE_FOR_TANKFIXEDCOVER,
		ADDEVENTSTREE_FOR_TANKFLOATCOVER,
		ADDINCIDENTEVENTSTREE,
		UPDATE_EVENTSTREE_STATE,
		INCREASE_SCALE,
		DECREASE_SCALE,
		FOCUS_OBJECT,
		GEOMETRY_CHANGE,
		CORRECT_PIPELINES,
		GET_MAP_COORDINATES,
		CLASS_OBJECT_NAME_TO_OBJECT_NAME,
    UPDATE_SELECTED_COLOR_OBJECT,
    APPLY_OBJECT_COLORS_TO_ALL_OBJECTS,
		APPLY_3DMODELS_TO_ALL_OBJECTS,
		CHANGE_POLYLINE_LENGTH,
		/// <summary> re-query the risk area of influence of "Object" after it changed (undo/redo) </summary>
		GET_RISK_AREA_OF_INFLUENCE,
		/// <summary> refill the substance grid before substances are deleted (DeleteObjectExecutor; no handler) </summary>
		FILL_SUBSTANCE_GRID,
		/// <summary> rename the children of "Object" after its geometry was edited (CEditVertexInstrument) </summary>
		RENAME_CHILDREN,
		/// <summary> re-create the standard incidents of the pipeline "Object" (no handler) </summary>
		REARRANGE_STANDARD_INCIDENTS,
		/// <summary> compute the fractions of the gas main line "Object" (no handler) </summary>
		CALCULATE_FRACTIONS,
		/// <summary> compute the standard (NOR) value of the gas apparatus "Object" (no handler) </summary>
		CALC_NOR_VALUE,
		/// <summary> ask whether the people group's IDF is in use (no handler) </summary>
		IS_IDF_USED,
		/// <summary> the document is about to change (no handler) </summary>
		DOCUMENT_CHANGE_REQUEST,
		/// <summary> "Object" changed by the user (no handler) </summary>
		OBJECT_CHANGED,
		/// <summary> create the parameters dock panel of the scenario manager (no handler) </summary>
		CREATE_PARAMETERS_DOCK_PANEL,
    /// <summary>
    /// End marker. Keep it last so ranges can be checked against First and Last.
    /// </summary>
    Last
  }

}
