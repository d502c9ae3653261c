/*
 * Turns a resource key into an ImageSource. It looks the key up as a DrawingGroup in the
 * application resources and rebuilds that group so every shape without its own fill uses a shared
 * background brush. It then wraps the copy in a DrawingImage. The string parameter picks the
 * brush: "Highlighted" selects the highlighted brush and anything else selects the normal one. One
 * shared instance is exposed through Instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Tumbleweed.Converters
{
  [ValueConversion(typeof(string), typeof(ImageSource))]
  class DrawingResourceNameConverter : IValueConverter
  {
    static DrawingResourceNameConverter()
    {
      Instance = new DrawingResourceNameConverter();
    }

    public static DrawingResourceNameConverter Instance { get; private set; }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // FindResource throws if the key is missing, and the cast fails if the resource is not a
      // DrawingGroup.
      DrawingGroup drawingGroup = (DrawingGroup) Application.Current.FindResource(value.ToString());
      string resourceName = (string) parameter == "Highlighted"
        ? "TumbleweedHighlightedFunctionalElementBackgroundBrush"
        : "TumbleweedNormalFunctionalElementBackgroundBrush";
      return new DrawingImage(ApplyPenAndBrushToDrawingGroup(drawingGroup,
        (Brush) Application.Current.FindResource(resourceName)));
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Builds a new group instead of changing the found one, so the shared resource keeps its own
    /// brushes. Nested groups are rebuilt recursively. Only DrawingGroup and GeometryDrawing
    /// children are carried into the copy.
    /// </summary>
    DrawingGroup ApplyPenAndBrushToDrawingGroup(DrawingGroup drawingGroup, Brush brush)
    {
      DrawingGroup newDrawingGroup = new DrawingGroup
      {
        Transform = drawingGroup.Transform,
        ClipGeometry = drawingGroup.ClipGeometry,
        Opacity = drawingGroup.Opacity,
        OpacityMask = drawingGroup.OpacityMask
      };
      foreach (Drawing drawing in drawingGroup.Children)
      {
        if (drawing is DrawingGroup)
        {
          newDrawingGroup.Children.Add(ApplyPenAndBrushToDrawingGroup((DrawingGroup) drawing, brush));
        }
        else if (drawing is GeometryDrawing)
        {
          GeometryDrawing geometryDrawing = (GeometryDrawing) drawing;
          // A shape's own brush wins, and the supplied brush only fills shapes that have none. The
          // pen and geometry objects are reused in the copy, not cloned.
          Brush geometryBrush = geometryDrawing.Brush ?? brush;
          newDrawingGroup.Children.Add(new GeometryDrawing(geometryBrush, geometryDrawing.Pen,
            geometryDrawing.Geometry));
        }
      }

      return newDrawingGroup;
    }
  }
}
