using System;

namespace AlveTra.Screens {
  /// <summary>
  /// Event arguments carrying one highlighted row index, starting at -1.
  /// </summary>
  public class HighlightEventArgs : EventArgs {
    public int HighlightedRow;
    public HighlightEventArgs(){
	  HighlightedRow = -1;
	}
  }
}
