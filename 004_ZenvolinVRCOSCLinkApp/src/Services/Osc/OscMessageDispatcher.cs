using System.Collections.Concurrent;

namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

/// <summary>
/// Called once for each dispatched message.
/// </summary>
public delegate void OscMessageHandler(OscMessage message);
