/*
 * Holds the ordered header columns of one grid, built from a project table, with the first column
 * marked Fixed. Remove, RemoveAt and Move keep this list and the table's column list at matching
 * indexes. The Height setter pushes the header height to every column. The table constructor first
 * registers an auto-filter entry for each table column in the upper view when one exists. Refresh
 * disposes all columns and buttons, then rebuilds them from the stored table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Velvario;
using Velvario.MPPPCL;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.Drawing;

namespace AlveTra.GridControl
{
    /// <summary>
    /// Insert, Remove and RemoveAt hide the List members rather than overriding them. Calls made
    /// through a List&lt;TColumn&gt; reference reach the base methods and leave the table
    /// untouched.
    /// </summary>
    public class TColumnsCollection : List<TColumn>, IDisposable
    {
        public GridControl ParentGrid;
        private Velvario.MPPPCL.Mpp.Table mTable;
        private int mHeight;
        /// <summary>
        /// Only columns present at assignment get the value. Columns added later through Add keep
        /// their own Height, while Insert copies it.
        /// </summary>
        public int Height
        {
            get { return mHeight; }
            set
            {
                mHeight = value;

                foreach (TColumn Column in this)
                {
                    Column.Height = mHeight;
                }
            }
        }

        /// <summary>
        /// Each column's Selected setter adds its cells to SelectedCells and invalidates the grid,
        /// once per column.
        /// </summary>
        public void SelectAll()
        {
            foreach (TColumn Column in this)
            {
                Column.Selected = true;
            }
        }

        /// <summary>
        /// mTable stays null here, so Remove, RemoveAt, Move and Refresh need the table
        /// constructor.
        /// </summary>
        public TColumnsCollection(GridControl grid)
        {
            ParentGrid = grid;
        }

        public TColumnsCollection(GridControl grid, Velvario.MPPPCL.Mpp.Table _Table, int _Height)
        {
            // Registration needs an upper view with a View and an AutoFilter, and a file on the
            // grid. It happens before any TColumn is built.
            if (Global.app.upperView != null && Global.app.upperView.View != null && Global.app.upperView.View.AutoFilter != null && grid.mFile != null)
            {
                foreach (Velvario.MPPPCL.Mpp.Column cz in _Table.Columns)
                {
                    Velvario.MPPPCL.Mpp.ColumnAutoFilter cafz = new Velvario.MPPPCL.Mpp.ColumnAutoFilter(grid.mFile, Velvario.MPPPCL.Mpp.AutoFilterListItemGenericTag.GenericInformationTypes.NormalValues, cz.FieldType, grid.mView.ItemsType, grid.mView.ScreenType);
                    Global.app.upperView.View.AutoFilter.AddColumn(cz.FieldType, cafz);
                }
            }

            ParentGrid = grid;
            bool Fixed = true;
            foreach (Velvario.MPPPCL.Mpp.Column Column in _Table.Columns)
            {
                Add(new TColumn(ParentGrid, Column, Fixed));
                Fixed = false;
            }
            mTable = _Table;
            // Assigned after the loop so the setter reaches every new column.
            Height = _Height;
        }

        public void Refresh()
        {
            bool Fixed = true;
            // Rebuilds every header from the table, disposing the old headers and their buttons.
            DisposeRightButtons();
            Dispose();
            this.Clear();
            foreach (Velvario.MPPPCL.Mpp.Column Column in mTable.Columns)
            {
                Add(new TColumn(ParentGrid, Column, Fixed));
                Fixed = false;
            }
            // Needs at least one table column; an empty table makes this index throw.
            this[0].Fixed = true;
            Height = mHeight;
        }

        /// <summary>
        /// The column is removed first, then inserted at the target's new index, so it lands before
        /// afterColumn. Remove also deletes its record from the table, so it is put back there at
        /// the same index.
        /// </summary>
        public void Move(TColumn mColumn, TColumn afterColumn)
        {
            if (mColumn != afterColumn)
            {
                Remove(mColumn);
                Insert(IndexOf(afterColumn), mColumn);
                // With [A,B,C,D], Move(A, C) removes A from both lists, giving [B,C,D]. A goes in
                // at IndexOf(C) = 1, giving [B,A,C,D]. The table gets A at index 1 as well.
                mTable.Columns.Insert(IndexOf(mColumn), mColumn.GetColumnBase());
            }
        }

        public void Insert(int index, TColumn column)
        {
            // Copies the header height so an inserted column matches its neighbours.
            column.Height = Height;
            base.Insert(index, column);
        }

        public void Remove(TColumn mColumn)
        {
            base.Remove(mColumn);
            mTable.Columns.Remove(mColumn.GetColumnBase());
        }

        public void RemoveAt(int index)
        {
            // Assumes the table column sits at the same index as the header.
            base.RemoveAt(index);
            mTable.Columns.RemoveAt(index);
        }


        public Velvario.MPPPCL.Support.Collections.ArrayList GetListClone()
        {
            return new Velvario.MPPPCL.Support.Collections.ArrayList(this);
        }

        /// <summary>
        /// Returns the collection itself, so callers see later changes.
        /// </summary>
        public IEnumerable<object> GetList()
        {
            return this;
        }

        /// <summary>
        /// Disposes each existing button but leaves the RightButton references set.
        /// </summary>
        public void DisposeRightButtons()
        {
            foreach (TColumn item in this)
            {
                if (item.RightButton != null)
                {
                    item.RightButton.Dispose();
                }
            }
        }

        /// <summary>
        /// Disposes each column's resources but leaves the columns in the list. Refresh clears them
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            foreach (TColumn Columns in this)
            {
                Columns.Dispose();
            }
        }
    }
}
