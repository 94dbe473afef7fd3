/*
 * Keeps three values for a layout group (its name, the displacement last applied to its children
 * and their last height) in the store that the constructor hands to the base class along with the
 * undo source. Each property reads and writes through the base class's GetValue and SetValue. They
 * are keyed by attached properties that the static constructor registers once under the owner name
 * "LayoutGroupState".
 */
using System.Windows;

using MineTro.Extensibility;

namespace MineTro.Data
{
  public class LayoutGroupState:AttachedBaseObject
  {
    private static AttachedProperty NameProperty;
    private static AttachedProperty PreviousChildrenDisplacementProperty;
    private static AttachedProperty PreviousChildrenHeightProperty;

    /// <summary>
    /// The undo source and store go straight to the base class, so this object adds no state of its
    /// own beyond the static keys.
    /// </summary>
    public LayoutGroupState(MineTro.Utils.IUndoSource undoSource,XmlBackedDictionary store) : base(undoSource, store)
    {
    }

    public string Name
    {
      get
      {
        return GetValue<string>(LayoutGroupState.NameProperty);
      }
      set
      {
        SetValue<string>(LayoutGroupState.NameProperty,value);
      }
    }

    public Vector PreviousChildrenDisplacement
    {
      get
      {
        return GetValue<Vector>(LayoutGroupState.PreviousChildrenDisplacementProperty);
      }
      set
      {
        SetValue<Vector>(LayoutGroupState.PreviousChildrenDisplacementProperty, value);
      }
    }

    public double PreviousChildrenHeight
    {
      get
      {
        return GetValue<double>(LayoutGroupState.PreviousChildrenHeightProperty);
      }
      set
      {
        SetValue<double>(LayoutGroupState.PreviousChildrenHeightProperty, value);
      }
    }

    //Static constructor

    static LayoutGroupState()
    {
      // Runs once, before the type is first used, so every key is set before a getter or setter
      // needs it; no metadata is passed here, unlike the footer settings.
      NameProperty = MineTro.Extensibility.AttachedProperty.RegisterProperty("Name", "LayoutGroupState", typeof(string));
      PreviousChildrenDisplacementProperty = MineTro.Extensibility.AttachedProperty.RegisterProperty("PreviousChildrenDisplacement", "LayoutGroupState", typeof(Vector));
      PreviousChildrenHeightProperty = MineTro.Extensibility.AttachedProperty.RegisterProperty("PreviousChildrenHeight", "LayoutGroupState", typeof(double));
    }
  }
}
