/*
 * Defaults for the camera exchange link: a plain-text TCP server on local port 8889 whose incoming
 * messages end with a line feed byte.
 */
using AutoMapper.Configuration.Annotations;
using LiteDB;

namespace IDCamPro.Communication;

[Serializable]
public class CameraExchangeSettings : evdaro.Communication.CommunicationSettings
{
    public CameraExchangeSettings()
    {
        Layer = evdaro.Communication.Layer.TcpServer;
        TcpServer.LocalPort = 8889;
        Serialization = evdaro.Communication.Serialization.Plain;
        LineEnd = [0xA]; // '\n';
    }
}
