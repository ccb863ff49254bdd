/*
 * Packs a set of presets into a JSON record that can be copied to the clipboard, saved through a
 * file picker or handed to the system share sheet, and later read back. Conversion in both
 * directions goes through the nested PresetData, which keeps only the name and parameters. File
 * sharing serializes to a temp file, renames it in the same folder to a sanitized name built from
 * the preset names, then passes that path to the saver or share request.
 */
using System.Text.Json;
using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Zenvolin.Utilities;
using Zenvolin.Utilities.IO;
using Zenvolin.Utilities.Json;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.App.Services.Presets;

[JsonContent(Identifier = "presets")]
public record PresetShareData
{
    public List<PresetData> Presets { get; set; } = [];
    
    public PresetShareData() { }

    public PresetShareData(IEnumerable<Preset> presets)
    {
        Presets = presets.Select(PresetData.Create).ToList();
    }

    public IEnumerable<Preset> GetPresets()
    {
        return Presets.Select(x => x.Convert());
    }

    public async Task ShareToClipboard(ToastService? toasts = null)
    {
        await Clipboard.SetTextAsync(Serialize());
        // The clipboard is written even without a toast service; only the notification is skipped.
        if (toasts is null) return;
        await toasts.DisplayToast(new Toast
        {
            Message = $"{GetToastName()} copied to clipboard",
            Style = BootstrapStyle.Success,
        });
    }

    public async Task ShareToFile(ToastService? toasts = null)
    {
        await UseTempFile(GetFileName(), async path =>
        {
            var name = Path.GetFileName(path);
            await using var stream = File.OpenRead(path);
            var result = await FileSaver.Default.SaveAsync(name, stream);
            // An unsuccessful save shows no toast.
            if (result.IsSuccessful && toasts is not null)
                await toasts.DisplayToast(new Toast
                {
                    Message = $"{GetToastName()} saved to {result.FilePath.Quote()}",
                    Style = BootstrapStyle.Success,
                });
        });
    }

    public async Task ShareJson()
    {
        var name = GetFileName();
        await UseTempFile(name, async path =>
        {
            var request = new ShareFileRequest(name, new ShareFile(path, "application/json"));
            await Share.Default.RequestAsync(request);
        });
    }

    private async Task UseTempFile(string name, Func<string, Task> action)
    {
        // The action is awaited inside this using scope, so it runs before tmp is disposed.
        using var tmp = new TempFile(".json");
        await File.WriteAllTextAsync(tmp.Path, Serialize());

        var dir = Path.GetDirectoryName(tmp.Path);
        var dest = Path.Join(dir, $"{name.SanitizeFileName()}.json");
        // Overwrite lets a repeated export with the same preset names replace the earlier file in
        // that folder.
        File.Move(tmp.Path, dest, overwrite: true);

        await action(dest);
    }

    private string GetFileName()
    {
        // One preset "A" gives "Preset_A"; presets "A" and "B" give "Presets_A,B".
        return Presets.Count == 1
            ? $"Preset_{Presets[0].Name}"
            : $"Presets_{Presets.Select(x => x.Name).Join(",").Limit(200, "…")}";
    }

    public string GetToastName()
    {
        return $"{(Presets.Count == 1 ? "Preset" : "Presets")} {Presets.Select(x => x.Name.Quote()).JoinEnumeration()}";
    }

    public string Serialize()
    {
        return JsonContainer.Serialize(this);
    }

    public static PresetShareData Deserialize(string json)
    {
        // A null deserialization result becomes an empty share with no presets.
        return JsonContainer.Deserialize<PresetShareData>(json) ?? new PresetShareData();
    }

    public record PresetData
    {
        public required string Name { get; set; }
        
        public required List<PresetParameter> Parameters { get; set; }

        public Preset Convert()
        {
            return new Preset
            {
                Name = Name,
                Avatar = null,
                Parameters = Parameters,
            };
        }

        public static PresetData Create(Preset preset)
        {
            return new PresetData
            {
                Name = preset.Name,
                Parameters = preset.Parameters.ToList(),
            };
        }
    }
}
