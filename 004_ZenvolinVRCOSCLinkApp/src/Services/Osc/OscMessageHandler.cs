/*
 * Callback signature that receives one OscMessage and returns nothing.
 */
namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

public delegate void OscMessageHandler(OscMessage message);
