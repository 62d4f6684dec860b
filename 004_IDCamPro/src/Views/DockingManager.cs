/*
 * Docking panel wrapper that picks either a standard or an evaluation layout file and opens the
 * camera, navigation, details, measurements and log views with it. The parameterless Show uses the
 * standard layout.
 */
using System.Windows;
using IDCamPro.Cameras;
using IDCamPro.Competition;

namespace IDCamPro.Views;

public class DockingManager : evdaro.Wpf.Docking.DockingPanel
{
    App app;

    public DockingManager(Syncfusion.Windows.Tools.Controls.DockingManager dockingManager) : base(dockingManager)
    {
        app = (Application.Current as App)!;
    }

    public void Show(bool isEvaluationLayout)
    {
        base.Show(GetLayoutFilename(isEvaluationLayout), typeof(LiveCameraView), typeof(NavigationView), typeof(DetailsView), typeof(MeasurementsView), typeof(evdaro.Wpf.Docking.LogView));
    }

    internal string GetLayoutFilename(bool isEvaluationLayout)
    {
        // The evaluation flag only adds a suffix before the extension, and the helper resolves the
        // name inside the documents folder.
        return app.Helper.GetDocumentsFilename($"WelreDex-Full-Layout{(isEvaluationLayout ? "-Evaluation" : "")}.xml");
    }

    public override void Show()
    {
        Show(false);
    }
}
