/*
 * Abstract grid column button for autofiltering; the static BuildAutofilterButton delegate is null
 * until assigned and then builds one for a grid and column.
 */
using System;

namespace AlveTra.Autofilter {
  public abstract class TAutoFilterButton : GridControl.TColumnButtonBase {
    public static Func<GridControl.GridControl, GridControl.TColumn, TAutoFilterButton> BuildAutofilterButton; 

    public abstract override bool ButtonVisible { get; set; }
    public abstract override int FieldType { get; set; }
    public abstract override void SetNewPosition(int x, int y, int w, int h);
    public abstract override void Dispose();

  }
}
