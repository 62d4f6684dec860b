/*
 * Settings for the exchange channel, defaulting to a TCP server on local port 8886 with XML
 * serialization, plus a flag that turns on sending bib-marker timing lines.
 */
using evdaro.Communication;

namespace IDCamPro.Communication
{
    [Serializable]
    public class ExchangeSettings : evdaro.Communication.CommunicationSettings
    {
        #region Public properties
        public bool SendBibMarkerAlgeProtocol { get; set; }
        #endregion Public properties

        #region Constructors
        public ExchangeSettings()
        {
            Layer = Layer.TcpServer;

            TcpServer.LocalPort = 8886;

            Serialization = Serialization.Xml;
        }
        #endregion Constructors
    }
}
