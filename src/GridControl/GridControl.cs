/*
 * Shows a project's tasks or resources as a grid of rows and table columns, with a fixed pool of
 * blank rows after them, and tracks focus, selection, hover, scrolling and clipboard state. Init
 * picks the items from the view's screen type, rebuilds the column and row collections, and then
 * resets scrolling and focus. Setting FocusedCell moves the focus flag from the old cell to the
 * new one, tells collaborators when the cell changes, and rebuilds the placeholder on editable
 * grids. The scroll handlers and OnPaint redraw the grid, and each expand or collapse runs a
 * before-callback, then the operation, then an after-callback with its result.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Velvario.MPPPCL;
using Velvario.MPPPCL.Mpp;
using AlveTra.SaveClassesManager;
using AlveTra.CustomControls;
using AlveTra.Dialogs;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Views;
using AlveTra.Menus;
using AlveTra.Commands;
using AlveTra.Dialogs.Resource_Management;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.Collaborative_Gantt_Chart;
using AlveTra.Menus.Drop_Down_Menu;
using AlveTra.Screens;
using AlveTra.WebSockets;

namespace AlveTra.GridControl
{
	public partial class GridControl : UserControl, IDisposable
	{
		private bool ExtendSelection;

		public bool UseLevel = false;

		public int DatePattern;

		public bool KeyControl;
		public bool KeyShift;

		public bool InTaskUpdateConfigurator = false;

		public object NativeGrid;

		public ScreenTypes ScreenType;

		bool _wasEnteredByMouse;

		public bool WasEnteredByMouse
		{
			get
			{
				return _wasEnteredByMouse;
			}
			set
			{
				_wasEnteredByMouse = value;
			}
		}

		/// <summary>
		/// Called by the OverCell setter with the hovered cell and its text; RemoveToolTip is
		/// called first on every change of hovered cell, so the two never stack.
		/// </summary>
		public Action<TCell, string> AddToolTip;
		public Action RemoveToolTip;

		private bool isPartial;
		private bool isCut;
		public bool CommaPressed;

		private PseudoInteractions.Control m_PlaceHolder;

		#region EventHandlers

		public Action<Task, object> ShowTaskInfo;

		public Action<Task> ShowReccuringTaskInfo;

		public Action<Resource> ShowResourceInfo;
		public Action<object> ShowAssignmentInfo;

		public Func<string, string, bool> ShowYesNoMessageBox;
		public Action<string, string> ShowMessageBox;
		#endregion

		public BitMatrix m_SelectedCellsBitMatrix = null;

		/// <summary>
		/// -1 is the starting value, before any row has been highlighted.
		/// </summary>
		int _Highlight = -1;
		public int Highlight
		{
			get
			{
				return _Highlight;
			}
			// The value is always stored, but it reaches TRows only once rows exist; both the old
			// and new highlighted rows are repainted, and only after the control has been created.
			set
			{
				_Highlight = value;

				if (TRows != null)
				{
					int oldhighlight = TRows.Highlight;
					TRows.Highlight = _Highlight;

					if (Created)
						Invalidate(oldhighlight, _Highlight);
				}
			}
		}

		// Menu delegates
		public Action ShowContextMenuColumns;
		public Action<int> ShowContextMenuTaskCell;
		public Action<int> ShowContextMenuResourceCell;
		public Action<int> ShowContextMenuAssignmentCell;
		public Action<int> ShowContextMenuTaskRow;
		public Action<int> ShowContextMenuResourceRow;
		public Action ShowContextMenuTables;

		public int ItemsCount
		{
			get
			{
				return TRows.Count;
			}
		}

		/// <summary>
		/// Absolute index into TRows of the first displayed row, counting hidden rows; only the
		/// vScrollBar_Value_Real setter writes it here.
		/// </summary>
		public int vScrollBar_Value;

		public int mVScrollBar_Value_Real = 0;

		protected int ParentVScrollValue = -1;

		public int vScrollBar_Value_Real
		{
			get
			{
				return mVScrollBar_Value_Real;
			}

			// Turns a count of visible rows into an absolute row index. With visibility [true,
			// false, true, true] and value 2, res becomes 0, 0, 1, 2, so RealRes is 3. A value
			// beyond the last visible row leaves RealRes at -1 and sets vScrollBar_Value to
			// TRows.Count.
			set
			{
				mVScrollBar_Value_Real = value;
				int res = -1, RealRes = -1;

				for (int i = 0; i < TRows.Count; i++)
				{
					if (TRows[i].Visible)
						res++;
					if (res == mVScrollBar_Value_Real)
					{
						RealRes = i;
						break;
					}
				}

				vScrollBar_Value = RealRes >= 0 ? RealRes : TRows.Count;

				// Compares the focused row's absolute index with the visible-row value, and only
				// moves the placeholder when a matching row was found.
				if (m_PlaceHolder != null && FocusedCell != null && (TRows.IndexOf(FocusedCell.PRow) >= value) && RealRes != -1)
				{
					RefreshPlaceHolderLocation();
				}
			}
		}

		public HScrollBarAdv hScrollBar;

		#region Declarations
		public ArrayList SelectedItems;
		public ArrayList SelectedResources;
		public ArrayList SelectedTasks;

		bool m_IsMouseDownFired = false;

		TCell _FocusedCell = null;
		bool Resizing, ResizingRows;
		public bool MovingColumn, MovingRow;
		bool OutliningCell;

		public ArrayList ClipboardTasks = new ArrayList();
		public ArrayList ClipboardResources = new ArrayList();

		public ArrayList ClipboardColumns = new ArrayList();
		public ArrayList ParentTasks = new ArrayList();

		public List<KeyValuePair<int, int>> PredecessorIndex = new List<KeyValuePair<int, int>>();

		public string oldtext = "";
		/// <summary>
		/// Number of blank rows placed in TRowsEmpty by both branches of Init.
		/// </summary>
		public int EmptyRowsCount = 50;

		public Lang Lang;
		public MPPFile mFile;
		public ViewData mView;
		Table mTable = null;

		public ArrayList AllItems;
		public TColumnsCollection TColumns;
		public TRowsCollection TRows;
		/// <summary>
		/// TRowsEmpty holds the blank rows shown below the real ones; focus falls back to its first
		/// row when TRows is empty, and collaboration identifies a blank row by its index here.
		/// </summary>
		public TRow TRowEmpty;
		public TRowsCollection TRowsEmpty;

		private ArrayList ColumnFieldTypes = new ArrayList();

		public ArrayList SelectedColumns = new ArrayList();
		public ArrayList SelectedRows = new ArrayList();
		public ArrayList SelectedCells = new ArrayList();
		public List<int> saved_SelectedRows = new List<int>();
		public List<int> saved_SelectedColumns = new List<int>();
		public List<CellPosition> saved_SelectedCells = new List<CellPosition>();
		public CellPosition saved_FocusedCell = new CellPosition(1, 0);
		public CellPosition saved_CellStart = new CellPosition(1, 0);
		public TCell SelectedFirstCell;
		public TRow SelectedFirstRow;
		private ArrayList PartialySelected = new ArrayList();
		TCell cellstart = null;

		private bool characterKey;
		private TColumn saved_LastSelectedColumn;

		public Action<TColumn> AfterSelectColumn;

		private TColumn lastSelectedColumn;
		private TColumn columnStart;
		public Action<bool> BeforeSelectAll;

		private PseudoInteractions.Control _mEditControl;
		private CellPosition EditedCellPosition;
		private TCell editedCell;
		public Action<TCell, int> OnShowEditControl;
		public Action DisableControls;
		public Func<bool> CheckEditControlValue;
		private EventHandler EditControlTextChanged;
		public Action<string> SwitchToGroupAction;
		public Action OnHideEditControl;
		public Action EnableControls;
		public Func<string> GetTextEditControl;
		public Func<bool> ExistEditControl;
		private bool InRecursiveHide;

		private TCell outlineCell;
		private TCell outlineFocus;
		private Point outlineCellLocation;
		private int outlineLevelDelta;

		public ScreenControl.AditionalPrintData PrintData;

		public int column;
		public int start;
		public int end;
		public int pos;
		public int row;

		public Func<int, bool, bool> ShowColumnDefinition;

		private TColumn oldColumnGlobal;

		private bool m_IsInIndentOutdent;

		public Action<string> OnFollowLink;

		public Action<string> SetClipboardText;

		ArrayList names = new ArrayList();

		public int ZoomX = 100;
		public int ZoomY = 100;

		bool useIdentation = true;
		bool usePlusMinus = true;

		public bool ResetScroll = true;

		private int indexOldColumn = -1;
		public int IndexOfNameColumnValue = -1;

		#region OverCell

		/// <summary>
		/// (-1, -1) means no cell is under the pointer; X is the row index and Y the column index
		/// into TRows.
		/// </summary>
		private Point _OverCell = new Point(-1, -1);
		private Point OverCell
		{
			// Acts only when the hovered cell changes. A collaborative tooltip takes priority and
			// ends the setter; otherwise the cell's own tooltip is shown only when the cell allows
			// it and its text is not empty.
			set
			{
				if (value.X != _OverCell.X || value.Y != _OverCell.Y)
				{
					if (RemoveToolTip != null)
					{
						RemoveToolTip();
					}
					_OverCell = value;
					if (_OverCell.X >= 0 && _OverCell.Y >= 0)
					{
						TCell t = (TCell)TRows[_OverCell.X].Cells[_OverCell.Y];

						if (t.TooltipInCollaborative != null)
						{
							if (AddToolTip != null)
							{
								AddToolTip(t, t.TooltipInCollaborative);
							}
							return;
						}

						if (t.ShowTooltip())
						{
							if (t.Tooltip != string.Empty)
							{
								if (AddToolTip != null)
								{
									AddToolTip(t, t.Tooltip);
								}
							}
						}
					}
				}
			}
		}

		#endregion OverCell

		public bool HasNoGroup
		{
			get
			{
				// We should hide the group only in the upper screen.
				if (ScreenControlParent.IsLower)
					return true;

				return mView.HasNoGroup;
			}
		}

		#region Focused Cell

		public TCell FocusedCell
		{
			// The old cell's flags are cleared before the field is overwritten. NewSelected is
			// computed before the assignment, so collaborators are told only about a real change.
			// The placeholder is rebuilt only on editable grids while Shift is not held and no
			// indent or outdent is running.
			set
			{
				if (_FocusedCell != null)
				{
					FocusedCell.IsPlaceHolderShown = false;
					_FocusedCell.Focused = false;
				}
				bool NewSelected = !(_FocusedCell == value);

				_FocusedCell = value;
				if (_FocusedCell != null)
				{
					if (NewSelected && Global.app.InCollaboration)
						SendFocusCell();

					_FocusedCell.Focused = true;
					if (IsEditable() && !KeyShift && !m_IsInIndentOutdent)
					{
						RemovePlaceHolder();
						CreatePlaceHolder();
						SetAndAddPlaceHolder();

						// To show a good highlight when touching
						Focus();
					}
				}
			}
			get
			{
				return _FocusedCell;
			}
		}
		/// <summary>
		/// A row tagged with a Task is sent by UniqueID, and a row with a null Tag is sent by its
		/// index among the blank rows. Rows tagged with anything else send nothing. The flag tells
		/// others whether an edit control is open.
		/// </summary>
		void SendFocusCell()
		{
			bool editingCell = EditControl != null;

			if ((FocusedCell.PRow.Tag != null))
			{
				if (FocusedCell.PRow.Tag is Task)
				{
					CollaborationManager.Instance.SelectFocusCell(((Task)FocusedCell.PRow.Tag).UniqueID, FocusedCell.PColumn.FieldType, editingCell);
				}
			}
			else
			{
				CollaborationManager.Instance.SelectFocusCellEmptyTRow(TRowsEmpty.IndexOf(FocusedCell.PRow), FocusedCell.PColumn.FieldType, editingCell);
			}
		}

		public bool IsCollaborative { get; set; }

		#endregion FocusedCell

		/// <summary>
		/// These messages are read from the language dictionary when the instance is created, so
		/// they stay in the language that was active at that moment.
		/// </summary>
		private string msgHyperlinkWarning = Global.lang.HPVDictionary["kHyperlink_WarningMsg"].ToString();
		private string msgOpenLinkWarning = Global.lang.HPVDictionary["kOpenLink_WarningMsg"].ToString();
		private string msgHyperlinkTaskInformation = Global.lang.HPVDictionary["kHyperlink_TaskInformation"].ToString();
		private string msgHyperlinkResourceInformation = Global.lang.HPVDictionary["kHyperlink_ResourceInformation"].ToString();
		private string msgHyperlinkTaskNotes = Global.lang.HPVDictionary["kHyperlink_TaskNotes"].ToString();
		private string msgHyperlinkResourceNotes = Global.lang.HPVDictionary["kHyperlink_ResourceNotes"].ToString();

		#endregion

		#region PlaceHolder

		private void SetAndAddPlaceHolder()
		{
		}

		private void CreatePlaceHolder()
		{
		}

		private void CreatePlaceHolderForUpAndDown()
		{
		}

		private void InitDurationUpAndDown()
		{
		}

		private void InitCompleteUpAndDown()
		{
		}

		private void PlaceHolderButtonDown_MouseDown(object sender, MouseEventArgs e)
		{
		}

		private void PlaceHolderButtonDown_MouseUp(object sender, MouseEventArgs e)
		{
		}

		private void PlaceHolderButtonUp_MouseDown(object sender, MouseEventArgs e)
		{
		}

		private void PlaceHolderButtonUp_MouseUp(object sender, MouseEventArgs e)
		{
		}

		private void RemovePlaceHolder()
		{
		}

		private void CreatePlaceHolderForDropButton()
		{
		}

		private void RefreshPlaceHolderLocation()
		{
		}

		private void OnPlaceHolderButtonOnClick(object sender, EventArgs args)
		{
		}

		#endregion

		#region Constructors

		/// <summary>
		/// InitializeComponent must run first, because Init sets hScrollBar.Maximum. Init(null,
		/// null) builds a default Entry table with blank rows only. While an edit control exists,
		/// the handler keeps horizontal scrolling disabled.
		/// </summary>
		public GridControl()
		{

			InitializeComponent();

			ScreenType = ScreenTypes.GanttChart;

			Init(null, null);

			SetLanguage(false);

			EditControlChanged += (sender) =>
			{
				hScrollBar.Enabled = sender == null;
			};

		}

		#endregion

		#region Init

		public void Init(MPPFile _MPPFile, ViewData _View)
		{
			// Without a view, the item list stays null; otherwise the items come from the screen
			// type, and screen types not listed in the switch also pass a null list.
			if (_View == null)
				Init(_MPPFile, _View, null);
			else
			{
				ArrayList l = null;
				ScreenType = _View.ScreenType;

				switch (_View.ScreenType)
				{
					case ScreenTypes.GanttChart:
					case ScreenTypes.TaskSheet:
					case ScreenTypes.TaskUsage:
						l = ScreenControlParent.AllTasks.Clone();
						break;

					case ScreenTypes.ResourceSheet:
					case ScreenTypes.ResourceUsage:
						l = _View.AllResources.Clone();
						// UseLevel is set only when the first resource's UniqueID is negative; an
						// empty list leaves it false.
						UseLevel = l.Count > 0 && ((Resource)l[0]).UniqueID < 0;
						break;

					case ScreenTypes.Form:

						l = new ArrayList();
						// The Form screen keeps only work resources, and UseLevel is then judged
						// on the first resource left after filtering.
						foreach (Resource r in _View.AllResources.Clone())
						{
							if (r.IsWork())
								l.Add(r);
						}
						UseLevel = l.Count > 0 && ((Resource)l[0]).UniqueID < 0;
						break;
				}

				Init(_MPPFile, _View, l);
			}
		}

		public void Init(MPPFile _MPPFile, ViewData _View, ArrayList AllItems)
		{
			// Each call starts with fresh selection lists, so selections from the previous data
			// are dropped.
			SelectedItems = new ArrayList();
			SelectedResources = new ArrayList();
			SelectedTasks = new ArrayList();

			this.AllItems = AllItems;
			int TimeScaleHeight = 51;
			mTable = null;
			mFile = _MPPFile;
			mView = _View;
			ArrayList tasks = null;

			TCell.GraphicsForMeasurement = AlveTra.PseudoDrawing.Measurement.Graphics;

			// The null-view branch builds an empty row list and does not call SetFocusCell, so
			// focus is left as it was.
			if (mView == null)
			{
				mTable = new Table("Entry", false, Global.app.Lang);
				ArrayList l = new ArrayList();
				DatePattern = mTable.DateFormat;

				TColumns = new TColumnsCollection(this, mTable, 34);
				TRowEmpty = new TRow(this, null, TColumns.GetList(), null, null);
				TRowsEmpty = new TRowsCollection(this, TColumns);
				for (int i = 0; i < EmptyRowsCount; i++)
					TRowsEmpty.Add(null);

				TRows = new TRowsCollection(this, l, TColumns, (mFile != null ? mFile.ProjectHeader.ShowProjectSummaryTask : true));

				vScrollBar_Value_Real = 0;

				hScrollBar.Maximum = TColumns.Count - 2;
			}
			else
			{
				mTable = mView.Table;

				tasks = AllItems;

				if (mView.ScreenType == ScreenTypes.ResourceSheet || mView.ScreenType == ScreenTypes.TaskSheet)
					TimeScaleHeight = 18;

				if (mTable != null)
				{
					AlveTra.PseudoDrawing.Font tfont = new AlveTra.PseudoDrawing.Font("Arial", 7.9f);

					foreach (Column c in mTable.Columns)
					{
						float titleHeight = TCell.GraphicsForMeasurement.MeasureString(c.Title, tfont).Height;
						if (TimeScaleHeight < titleHeight)
							TimeScaleHeight = (int)Math.Ceiling(titleHeight);
					}
				}

				DatePattern = mTable.DateFormat;

				// The buttons of the old column collection are released before it is replaced.
				if (TColumns != null) TColumns.DisposeRightButtons();

				// The header height passed to the columns is taken from the view's timescale.
				TimeScaleHeight = mView.Timescale.Height;

				TColumns = new TColumnsCollection(this, mTable, TimeScaleHeight);

				TRowEmpty = new TRow(this, null, TColumns.GetList(), null, null);
				TRowsEmpty = new TRowsCollection(this, TColumns);
				for (int i = 0; i < EmptyRowsCount; i++)
					TRowsEmpty.Add(null);

				TRows = new TRowsCollection(this, tasks, TColumns, (mFile != null ? mFile.ProjectHeader.ShowProjectSummaryTask : true), mView.ScreenType);

				// With ResetScroll false, the previous vertical position and horizontal Maximum
				// are kept for the new rows; with 10 columns a reset gives a Maximum of 8.
				if (ResetScroll)
				{
					vScrollBar_Value_Real = 0;
					hScrollBar.Maximum = TColumns.Count - 2;
				}

				SetFocusCell();
			}


			// In the lower pane of a split window, plus/minus glyphs are turned off, and
			// indentation is also turned off when the lower view is a Gantt chart.
			if (Global.app.IsWindowSplit && ScreenControlParent != null && ScreenControlParent.IsLower)
			{
				usePlusMinus = false;
				if (ScreenControlParent.View.ScreenType == ScreenTypes.GanttChart)
					useIdentation = false;
			}

			Invalidate(true);
		}

		/// <summary>
		/// Clears focus, then focuses column 1 of the first real row, or of the first blank row
		/// when there are no real rows; fewer than two columns leaves no cell focused.
		/// </summary>
		void SetFocusCell()
		{
			FocusedCell = null;

			if (TColumns.Count >= 2)
			{
				if (TRows.Count > 0)
				{
					FocusedCell = (TCell)TRows[0].Cells[1];
					FocusedCell.Focused = true;
					SelectCell(FocusedCell);
				}
				else if (TRowsEmpty.Count > 0)
				{
					FocusedCell = (TCell)TRowsEmpty[0].Cells[1];
					FocusedCell.Focused = true;
					SelectCell(FocusedCell);
				}
			}
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			hScrollBar = new HScrollBarAdv();
			hScrollBar.Name = "hScrollBar";
			hScrollBar.Size = new Size(328, 16);
			hScrollBar.ValueChanged += new EventHandler(hScrollBar_ValueChanged);
			hScrollBar.Scroll       += new ScrollEventHandler(hScrollBar_Scroll);

			this.Name               = "GridControl";
			this.Size               = new Size(328, 416);
		}
		#endregion

		#region Event Handler Implementation

		void hScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			Invalidate(true);
		}

		/// <summary>
		/// The placeholder is moved only when the focused cell's column index is greater than the
		/// new scroll value; the grid is always redrawn.
		/// </summary>
		void hScrollBar_ValueChanged(object sender, EventArgs e)
		{
			if (m_PlaceHolder != null && TColumns.IndexOf(FocusedCell.PColumn) > hScrollBar.Value)
			{
				RefreshPlaceHolderLocation();
			}

			Invalidate(true);
		}


		#endregion
		/// <summary>
		/// Outside collaborative mode, exceptions from Draw reach the caller.
		/// </summary>
		public void OnPaint(PaintEventArgs e)
		{
			// catch unpredictable command side-effects when working in collaborative mode

			if(IsCollaborative)
			{
				try
				{
					Draw(e.Graphics, e.ClipRectangle);
				} catch (Exception)
				{
				}

			}
			else
			{
				Draw(e.Graphics, e.ClipRectangle);
			}

		}

		#region Events called from Commands

		/// <summary>
		/// The before-callback gets the row index before anything changes, and the value returned
		/// by Expand is passed to the after-notification with that same index.
		/// </summary>
		protected virtual void OnBeforeExpand(int e, object s = null)
		{
			if (BeforeExpand != null)
				BeforeExpand(e);

			int v = Expand(e, s);
			RaiseAfterExpand(e, v);
		}

		/// <summary>
		/// Mirrors OnBeforeExpand: the callback runs first, then Collapse, and its result goes to
		/// the after-notification.
		/// </summary>
		protected virtual void OnBeforeCollapse(int e, object s = null)
		{
			if (BeforeCollapse != null)
				BeforeCollapse(e);

			int v = Collapse(e, s);
			RaiseAfterCollapse(e, v);
		}

		/// <summary>
		/// Runs only when a handler is attached, passing the row index and the count from the
		/// expand step.
		/// </summary>
		protected virtual void OnAfterExpand(int e, int c)
		{
			if (AfterExpand != null)
				AfterExpand(e, c);
		}

		protected virtual void OnAfterCollapse(int e, int c)
		{
			if (AfterCollapse != null)
				AfterCollapse(e, c);
		}

		#endregion
	}
}
