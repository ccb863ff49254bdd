/*
 * Stores one user preference as a key of at most 100 characters with an optional string value.
 */
using System.ComponentModel.DataAnnotations;

namespace Zenvolin.VRC.OSCLink.App.Data.Settings
{
    public class UserPreference
    {
        [Key]
        [StringLength(100)]
        public required string Key { get; init; }
        
        public string? Value { get; set; }
    }
}
