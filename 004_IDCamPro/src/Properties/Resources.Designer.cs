namespace IDCamPro.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the program's own texts (Resources.resx).
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager? resourceMan;

        private static global::System.Globalization.CultureInfo? resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("IDCamPro.Properties.Resources", typeof(Resources).Assembly);

        internal static global::System.Globalization.CultureInfo? Culture {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static string SplashscreenImagePath => ResourceManager.GetString("SplashscreenImagePath", resourceCulture)!;

        internal static string Resetting => ResourceManager.GetString("Resetting", resourceCulture)!;

        internal static string InitializingApplication => ResourceManager.GetString("InitializingApplication", resourceCulture)!;

        internal static string LoadingLastUsedCompetition => ResourceManager.GetString("LoadingLastUsedCompetition", resourceCulture)!;

        internal static string Error => ResourceManager.GetString("Error", resourceCulture)!;

        internal static string CreatingEvent => ResourceManager.GetString("CreatingEvent", resourceCulture)!;

        internal static string StartingServices => ResourceManager.GetString("StartingServices", resourceCulture)!;

        internal static string InitializingCameraDevices => ResourceManager.GetString("InitializingCameraDevices", resourceCulture)!;

        internal static string InitializingCameras => ResourceManager.GetString("InitializingCameras", resourceCulture)!;

        internal static string Confirmation => ResourceManager.GetString("Confirmation", resourceCulture)!;

        internal static string LoadingCompetition => ResourceManager.GetString("LoadingCompetition", resourceCulture)!;

        internal static string AboutText => ResourceManager.GetString("AboutText", resourceCulture)!;

        internal static string _Navigation => ResourceManager.GetString("_Navigation", resourceCulture)!;

        internal static string Refreshing_Warnings___ => ResourceManager.GetString("Refreshing_Warnings___", resourceCulture)!;

        internal static string Refresh_Warnings => ResourceManager.GetString("Refresh_Warnings", resourceCulture)!;
    }
}
