/*
 * Button types attached to grid columns. The base class gives virtual no-op members, and the
 * abstract subclass makes them abstract again so each concrete editable button must implement
 * them. A static factory delegate lets callers create that button for a grid and column without
 * naming the concrete type.
 */
using System;
using AlveTra.PseudoInteractions;
using Velvario.MPPPCL.Mpp;
using AlveTra;



namespace AlveTra.GridControl
{
    public class TColumnButtonBase
    {
        public virtual bool ButtonVisible
        {
            get;set;
        }
        public virtual int FieldType
        {
            get;set;
        }
        public virtual void Dispose() { }
        public virtual void SetNewPosition(int x, int y, int w, int h) { }

    }

    public abstract class TaskUpdateEditableButton : TColumnButtonBase
    {
        /// <summary>
        /// Factory for the concrete button; it stays null until some code assigns it, so calling it
        /// before then throws.
        /// </summary>
        public static Func<GridControl, TColumn, TaskUpdateEditableButton> BuildTaskUpdateEditableButton;
        /// <summary>
        /// Re-declared abstract, so a concrete subclass cannot inherit the base's plain
        /// auto-property and must implement this member itself.
        /// </summary>
        public abstract override bool ButtonVisible
        {
            get;set;
        }
        public abstract override int FieldType
        {
            get;set;
        }
        public abstract override void SetNewPosition(int x, int y, int w, int h);
        public abstract override void Dispose();
    }



}
