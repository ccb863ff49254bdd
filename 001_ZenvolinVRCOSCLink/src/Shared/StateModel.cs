using System.Text.Json.Serialization;

namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// A `with` copy shares the Properties dictionary; use ShallowClone to get a separate one.
/// </summary>
public record StateModel : IJsonOnDeserialized
{
    /// <summary>
    /// Name of the <see cref="AppContext"/> switch that determines whether properties should
    /// be deserialized from JSON or not.
    /// </summary>
    public const string DeserializeSwitch = $"{nameof(Zenvolin)}.{nameof(VRC)}.{nameof(OSCLink)}.{nameof(Shared)}.{nameof(StateModel)}::Deserialize";

    public StateModel()
    {
        // Starts empty so ApplyPropertyUpdate works on a new instance without a null check.
        Properties = [];
    }

    /// <summary>
    /// The active avator's name.
    /// </summary>
    public string? AvatarName { get; set; }

    /// <summary>
    /// State properties collected from the avatar.
    /// </summary>
    public Dictionary<string, StatePropertyModel> Properties { get; set; }

    /// <summary>
    /// Shallow clone the current state.
    /// </summary>
    /// <remarks>
    /// We are cloning the dictionary. Remaining values are immutable.
    /// </remarks>
    public StateModel ShallowClone()
    {
        // Only the dictionary is copied; the StatePropertyModel entries are shared with this
        // instance.
        var properties = Properties.ToDictionary();
        return this with { Properties = properties };
    }

    /// <summary>
    /// Applies a property update to the state.
    /// </summary>
    public StatePropertyUpdateType ApplyPropertyUpdate(StatePropertyUpdateModel model)
    {
        if (Properties.TryGetValue(model.Path, out StatePropertyModel? property))
        {
            // The existing entry is changed in place and keeps its description, OSC type and
            // access.
            property.Value = model.Value;
            return StatePropertyUpdateType.Update;
        }

        // A path not seen before gets no description, the update's OSC type and read-write access.
        Properties.Add(model.Path, new StatePropertyModel
        {
            Description = null,
            OscType = model.OscType,
            Access = StatePropertyAccess.ReadWrite,
            Value = model.Value
        });

        return StatePropertyUpdateType.Add;
    }

    /// <summary>
    /// Runs after System.Text.Json fills Properties. If the switch is unset, values are still
    /// deserialized.
    /// </summary>
    void IJsonOnDeserialized.OnDeserialized()
    {
        // If the switch has been explicitly set to false, we skip deserialization.
        // This allows the client layer to control deserialization with `DeserializeValue` when they need it.
        if (AppContext.TryGetSwitch(DeserializeSwitch, out bool enabled) && !enabled)
            return;

        // Each raw value is replaced by the result of DeserializeValue, which is given its path.
        foreach ((string path, StatePropertyModel property) in Properties)
            property.Value = property.DeserializeValue(path);
    }
}
