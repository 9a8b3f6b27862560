using AlveTra.PseudoDrawing;

namespace AlveTra.Collaborative_Gantt_Chart {
  /// <summary>
  /// Mutable pair of a display name and a pseudo-drawing color.
  /// </summary>
  public class NameAndColor {
    public string Name { get; set; }
    public Color Color { get; set; }
  }
}
