/*
 * Packages a list of presets into a JSON-serializable record that can be copied to the clipboard,
 * saved through a file picker, sent to the platform share sheet, or parsed back into presets. Each
 * preset is reduced to a PresetData holding only its name and parameters, so the avatar is lost
 * and comes back as null. File-based sharing goes through UseTempFile, which serializes to a
 * temporary file, renames it to a sanitized name built from the preset names, and then runs the
 * caller's action on that path.
 */
using CommunityToolkit.Maui.Storage;
using JetBrains.Annotations;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Zenvolin.Utilities;
using Zenvolin.Utilities.Formatting;
using Zenvolin.Utilities.IO;
using Zenvolin.Utilities.Json;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.App.Services.Presets;

[PublicAPI]
[JsonContent(Identifier = "presets")]
public record PresetShareData {
    /// <summary>
    /// Starts with an empty list so Presets is not null when this constructor is used.
    /// </summary>
    public PresetShareData() {
        Presets = [];
    }

    public PresetShareData(IEnumerable<Preset> presets) {
        Presets = presets
            .Select(PresetData.Create)
            .ToList();
    }

    public List<PresetData> Presets { get; set; }

    public IEnumerable<Preset> GetPresets() {
        return Presets.Select(x => x.Convert());
    }

    public async Task ShareToClipboard(ToastService? toasts = null) {
        await Clipboard.SetTextAsync(Serialize());

        if (toasts is not null) {
            await toasts.DisplayToast(new() {
                Message = GetToastName() + " copied to clipboard",
                Style   = BootstrapStyle.Success
            });
        }
    }

    public async Task ShareToFile(ToastService? toasts = null) {
        await UseTempFile(GetFileName(), async path => {
            var name = Path.GetFileName(path);
            await using var stream = File.OpenRead(path);
            var saveResult = await FileSaver.Default.SaveAsync(name, stream);
            // A cancelled or failed save shows no toast.
            if (saveResult.IsSuccessful && toasts is not null) {
                await toasts.DisplayToast(new() {
                    Message = $"{GetToastName()} saved to {saveResult.FilePath.Quote()}",
                    Style   = BootstrapStyle.Success
                });
            }
        });
    }

    public async Task ShareJson() {
        var name = GetFileName();
        await UseTempFile(name, path => {
            var request = new ShareFileRequest(name, new ShareFile(path, "application/json"));
            return Share.Default.RequestAsync(request);
        });
    }

    /// <summary>
    /// Writes the data to a temp file on disk, renames it to the given <paramref name="name"/>
    /// and passes its path to the given <paramref name="action"/>.
    /// </summary>
    private async Task UseTempFile(string name, Func<string, Task> action) {
        name = name.SanitizeFileName();
        using var tempFile = new TempFile(".json");

        // Serialize to the temp file
        await File.WriteAllTextAsync(tempFile.Path, Serialize());

        // Move the temp file to a file with the given name in the same directory
        var path = Path.Join(Path.GetDirectoryName(tempFile.Path), name + ".json");
        // Overwriting lets a leftover file with the same name in that directory be replaced
        // instead of throwing.
        File.Move(tempFile.Path, path, true);

        // The action is awaited here, so the file is still in place for the whole time the action
        // uses it.
        await action(path);
    }

    private string GetFileName() {
        // For example, one preset named Idle gives "Preset_Idle", while presets A and B give
        // "Presets_A,B", with the joined names passed through Limit(200).
        if (Presets.Count == 1) return "Preset_" + Presets[0].Name;

        return "Presets_" + Presets
            .Select(x => x.Name)
            .Join(",")
            .Limit(200);
    }

    public string GetToastName() {
        return (Presets.Count == 1 ? "Preset" : "Presets")
               + " "
               + Presets.Select(x => x.Name.Quote()).JoinEnumeration();
    }

    public string Serialize() => JsonContainer.Serialize(this);

    /// <summary>
    /// A null result from JsonContainer gives an empty share rather than null.
    /// </summary>
    public static PresetShareData Deserialize(string json) => JsonContainer.Deserialize<PresetShareData>(json) ?? new PresetShareData();

    public record PresetData {
        public required string                  Name       { get; set; }
        public required List<PresetParameter>   Parameters { get; set; }

        /// <summary>
        /// The same Parameters list instance is handed to the new Preset, so changes to one show in
        /// the other.
        /// </summary>
        public Preset Convert() {
            return new Preset {
                Name       = Name,
                Avatar     = null,
                Parameters = Parameters
            };
        }

        /// <summary>
        /// ToList builds a new list, so adding or removing parameters on the preset later does not
        /// change this share.
        /// </summary>
        public static PresetData Create(Preset preset) {
            return new PresetData {
                Name = preset.Name,
                Parameters = preset.Parameters.ToList()
            };
        }
    }
}
