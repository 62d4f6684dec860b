namespace IDCamPro.Measurement.UserControls;

/// <summary>
/// An element that the dragging canvas moves; its point follows the drag.
/// </summary>
public interface IDraggingElement
{
    SerializablePoint Point { get; set; }
}
