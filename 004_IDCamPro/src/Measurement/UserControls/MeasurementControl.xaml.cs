/*
 * Hosts one reference and draws it onto the control. ApplyReferenceSettings picks the reference
 * class from the runtime type of the settings, initializes it and requests a redraw. Every drag on
 * the canvas also triggers a redraw, so the drawn reference follows the moved markers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IDCamPro.Competition;
using IDCamPro.Measurement.References;
using evdaro.Wpf.Extensions;

namespace IDCamPro.Measurement.UserControls;

public partial class MeasurementControl : UserControl
{
    public IReference? Reference { get; private set; }
    public bool IsSetup { get; set; }

    public MeasurementControl()
    {
        InitializeComponent();
    }

    private void UserControl_Initialized(object? sender, EventArgs e)
    {
        // Canvas is subscribed to once, when the control is initialized.
        Canvas.Dragging += OnDragging;
    }

    /// <summary>
    /// Only radial and segmented settings are accepted. Any other type throws NotSupportedException
    /// and leaves the existing Reference unchanged.
    /// </summary>
    internal void ApplyReferenceSettings(MeasurementViewModel measurementViewModel, IReferenceSettings settings)
    {
        if(settings is RadialReferenceSettingsEntity radialSettings)
        {
            Reference = new RadialReference(measurementViewModel, radialSettings, this, IsSetup);
        }
        else if(settings is SegmentedReferenceSettingsEntity segmentedReferenceSettings)
        {
            Reference = new SegmentedReference(measurementViewModel, segmentedReferenceSettings, this, IsSetup);
        }
        else
        {
            throw new NotSupportedException();
        }

        // Initialize runs after Reference is assigned, so the reference is already set when the
        // control next renders.
        Reference.Initialize();

        // This forces OnRender to run again with the new reference.
        InvalidateVisual();
    }

    private void OnDragging(object? sender, LocationChangedEventArgs e)
    {
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        if(Reference != null)
        {
            // The reference draws before the base rendering does.
            Reference.OnRender(drawingContext);
        }
        base.OnRender(drawingContext);
    }

    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Appending a line applies only to a segmented reference, so with any other reference the
        // menu item does nothing.
        if(Reference is SegmentedReference segmentedReference)
        {
            segmentedReference.AppendLine();
        }
    }
}
