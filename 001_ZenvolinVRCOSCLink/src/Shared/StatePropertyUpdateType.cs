/*
 * Tells an update of an existing property from adding one.
 */
using System.Text.Json.Serialization;

namespace Zenvolin.VRC.OSCLink.Shared;

public enum StatePropertyUpdateType
{
    Update,
    Add
}
