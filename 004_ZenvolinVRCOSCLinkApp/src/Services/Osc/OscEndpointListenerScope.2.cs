namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

/// <summary>
/// The scope of the osc listener.
/// </summary>
public enum OscEndpointListenerScope : int
{
    /// <summary>
    /// Only listens for messages directly on the attached node.
    /// </summary>
    Node,
    /// <summary>
    /// Listens for messages on all descendants inside the attached node.
    /// </summary>
    Tree
}
