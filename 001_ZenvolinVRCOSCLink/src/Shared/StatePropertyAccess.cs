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
    NoValue = 0,
    
    /// <summary>
    /// The value will be defined by a remote client, and the server will it.
    /// </summary>
    ReadOnly = 1,
    
    /// <summary>
    /// The server will define the value, but clients can access it.
    /// </summary>
    WriteOnly = 2,
    
    /// <summary>
    /// Both the client and server can access and define the value.
    /// </summary>
    ReadWrite = ReadOnly | WriteOnly,

    // The names the app and the library use.
    None = NoValue,
    Read = ReadOnly,
    Write = WriteOnly,
}
