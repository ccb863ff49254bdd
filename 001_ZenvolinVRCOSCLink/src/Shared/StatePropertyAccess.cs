namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Defines how the VRCFT api can access the property.
/// </summary>
[Flags]
public enum StatePropertyAccess
{
    /// <summary>
    /// The property has no value.
    /// </summary>
    None = 0,
    
    /// <summary>
    /// The value will be defined by a remote client, and the server will it.
    /// </summary>
    Read = 1,
    
    /// <summary>
    /// The server will define the value, but clients can access it.
    /// </summary>
    Write = 2,
    
    /// <summary>
    /// Both the client and server can access and define the value.
    /// </summary>
    ReadWrite = Read | Write,
}
