using System.IO;
using evdaro.Licensing.Xml;
using evdaro.Licensing.Xml.Online;
using evdaro.Wpf;

namespace evdaro.Licensing.Wpf.Windows;

/// <summary>
/// The licence of an application: the licence file of the online activation and the attached
/// dongles, read at initialisation and at every check. The mode tells which of them licenses the
/// application; the subclass shows the state (Refresh) and opens the licence window.
/// </summary>
internal abstract class LicenseInformationViewModel : NotifyPropertyChanged
{
    private readonly string productName;
    private DongleProduct? dongleProduct;
    private bool initialized;

    protected LicensingModes mode = LicensingModes.OnlineActivation;

    /// <summary>
    /// Set while the refresh of the initialisation runs: only that one may show a message box.
    /// </summary>
    protected bool showMessage;

    protected LicenseInformationViewModel(System.Windows.Application application, string title)
    {
        productName = application.GetType().Assembly.GetName().Name!;
        Title = title;
        // Every change notice, also the one after cameras got their serial numbers, re-evaluates the state.
        PropertyChanged += _Update;
    }

    public string Title { get; }

    internal OnlineActivation? Activation { get; private set; }

    internal Dongle Dongle { get; } = new();

    public bool RestrictionsVisible { get; private set; }

    private bool UsesDongle => mode is LicensingModes.Dongle or LicensingModes.Server;

    public LicensingStates LicenseState => UsesDongle ? Dongle.State : Activation?.State ?? LicensingStates.NoLicenseFilePresent;

    public string? Licensee => UsesDongle ? Dongle.Licensee : Activation?.License?.Licensee;

    public string ValidUntil
    {
        get
        {
            var until = UsesDongle ? Dongle.Validity : Activation?.License?.ExpirationDate?.LocalDateTime;
            return until == null || until == DateTime.MaxValue ? "-" : until.Value.ToString("d");
        }
    }

    /// <summary>
    /// Why the licence file was refused.
    /// </summary>
    public string? StateText => Activation?.License?.StateText;

    /// <summary>
    /// Why the licence server issued no licence file.
    /// </summary>
    public string? ActivationMessage => Activation?.Message;

    public string? Summary => Activation?.License?.GetSummary();

    public string? Restrictions => Activation?.License?.RestrictionsString;

    protected void AddOnlineActivation(OnlineActivationSettings settings) =>
        Activation = new OnlineActivation(settings, productName, Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), productName, "License.xml"));

    protected void AddDongle(DongleProduct product) => dongleProduct = product;

    /// <summary>
    /// Chooses the mode (a valid dongle of the product, else the online activation) and, once
    /// initialised, refreshes.
    /// </summary>
    protected void _Update(object? sender, EventArgs? e)
    {
        mode = dongleProduct != null && Dongle.State == LicensingStates.ValidLicensePresent ? LicensingModes.Dongle : LicensingModes.OnlineActivation;
        if (initialized)
            Refresh();
    }

    protected void HideAllRestrictions() => RestrictionsVisible = false;

    protected void ShowAllRestrictions() => RestrictionsVisible = true;

    public abstract void Refresh();

    public virtual async Task InitializeAsync()
    {
        initialized = true;
        showMessage = true;
        try
        {
            await UpdateAsync();
        }
        finally
        {
            showMessage = false;
        }
    }

    /// <summary>
    /// Reads the licence file (after asking the licence server for one when no valid one is present)
    /// and the dongles, then tells that everything changed.
    /// </summary>
    public async Task UpdateAsync()
    {
        await Task.Run(async () =>
        {
            if (Activation != null)
            {
                Activation.Load();
                await Activation.ActivateAsync();
            }

            if (dongleProduct != null)
                Dongle.Read(dongleProduct.Value);
        });
        OnPropertyChanged(string.Empty);
    }

    public async Task CheckLicenseAndShowDialogAsync()
    {
        await UpdateAsync();
        await ShowLicenseInfoAsync();
    }

    internal abstract Task ShowLicenseInfoAsync();
}
