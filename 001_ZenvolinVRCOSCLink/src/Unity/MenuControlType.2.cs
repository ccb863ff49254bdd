namespace Zenvolin.VRC.OSCLink.Unity;

/// <summary>
/// The numbers are fixed explicitly, so they stay stable if entries are reordered.
/// </summary>
public enum MenuControlType
{
    /// <summary>
    /// Pushbutton which triggers the parameter when pressed down, similar to typical buttons in other OSC tools.
    /// </summary>
    Button = 0,
        
    /// <summary>
    /// Switch button which holds a true or false value until flipped back, similar to toggle buttons in other OSC tools.
    /// </summary>
    Toggle = 1,
        
    /// <summary>
    /// Sends a float between 0-1 by pulling the selection away from the center of the circle.
    /// </summary>
    Radial = 2,
        
    /// <summary>
    /// Sends two floats (often called X and Y) between -1 and 1, similar to the analog stick on a traditional controller.
    /// </summary>
    TwoAxis = 3,
        
    /// <summary>
    /// Sends four floats (often called Up, Down, Left and Right) between 0 and 1, similar to a DPAD on a traditional controller.
    /// </summary>
    FourAxis = 4,
        
    /// <summary>
    /// Opens a submenu in the selected location.
    /// </summary>
    Folder = 5,
}
