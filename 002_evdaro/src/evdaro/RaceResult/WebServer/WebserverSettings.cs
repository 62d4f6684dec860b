/*
 * Holds whether the local webhook server starts and which TCP port it listens on, with defaults of
 * enabled and 8181.
 */
namespace evdaro.RaceResult.WebServer
{
    public class WebserverSettings
    {
        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public ushort LocalPortNr
        {
            get => _localportnr;
            set => _localportnr = value;
        }

        private bool _enabled = true;
        private ushort _localportnr = 8181;
    }
}
