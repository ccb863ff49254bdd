/*
 * Stores avatar presets through an EF Core context factory and moves parameter values between
 * presets and a live OSC session reached through StateHubClient. Each database method opens its
 * own short-lived context, so entities passed in are attached afresh with Update or Remove.
 * Recording reads the session's /avatar/parameters/ properties, links them to menu controls with
 * MapMenu and drops blacklisted names with FilterBlacklist. Applying resolves each stored
 * parameter back to an address through the current menu and writes only the addresses the session
 * exposes, then reports the outcome as a toast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.App.Data;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;
using Zenvolin.VRC.OSCLink.Shared.Extensions;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.App.Services.Presets;

/// <summary>
/// Keeps no state beyond the injected services, because every call creates and disposes its own
/// database context.
/// </summary>
[Transient]
public class PresetsService
{
    private readonly IDbContextFactory<AppDbContext> _dbFactory;
    private readonly ToastService            _toasts;
    private readonly ILogger<PresetsService> _logger;

    public PresetsService(IDbContextFactory<AppDbContext> dbf, ToastService toasts, ILogger<PresetsService> log)
    {
        _dbFactory = dbf;
        _toasts    = toasts;
        _logger    = log;
    }
    /// <summary>
    /// The global settings row is the one with neither Avatar nor Category. When no such row
    /// exists, a new unsaved PresetSettings with defaults is returned.
    /// </summary>
    public async Task<PresetSettings> LoadSettingsAsync()
    {
        await using var db = await _dbFactory.CreateDbContextAsync();

        return await db.PresetSettings.FirstOrDefaultAsync(x => x.Avatar == null && x.Category == null)
        ?? new PresetSettings();
    }

    public async Task SaveSettingsAsync(PresetSettings model)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        // Update attaches a model that came from another context. EF Core inserts or updates it
        // depending on whether its key is already set.
        db.PresetSettings.Update(model);
        await db.SaveChangesAsync();
    }

    public async Task<List<Preset>> LoadPresetsAsync(string avatarId)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();

        // Sorting by Order returns presets in the order the user arranged them.
        return await db.Presets
            .Where(x => x.Avatar.Id == avatarId)
            .OrderBy(x => x.Order)
            .ToListAsync();
    }

    public async Task DeletePresetAsync(Preset preset)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        db.Presets.Remove(preset);
        await db.SaveChangesAsync();
    }

    public async Task SavePresetsAsync(string avatarId, IEnumerable<Preset> presets)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        // If no avatar row exists for this id, one is added to the same context, so SaveChanges
        // inserts it together with the presets.
        var               avatar = await db.Avatars.FindAsync(avatarId) ?? db.Avatars.Add(new Avatar(avatarId)).Entity;

        // Finds the highest Order this avatar already uses, or 0 when it has no presets because of
        // DefaultIfEmpty. For example, existing orders 1, 2 and 5 give 5, so two new presets
        // receive 6 and 7.
        var newOrderCounter = await db.Presets
            .Where(x => x.Avatar.Id == avatarId)
            .Select(x => x.Order)
            .DefaultIfEmpty()
            .MaxAsync();


        foreach (var p in presets)
        {
            p.Avatar = avatar;

            // An Order of 0 marks a preset that has never been placed. Presets that already have
            // an order keep it.
            if (p.Order == 0)
            {
                newOrderCounter++;
                p.Order = newOrderCounter;
            }

            db.Update(p);
        }

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Failures are not rethrown. They are logged and shown as a danger toast that does not
    /// auto-hide.
    /// </summary>
    public async Task ApplyPresetAsync(Preset preset, StateHubClient stateClient)
    {
        var helper = new ExpressionsParameterHelper(stateClient);

        try
        {
            var  settings    = await LoadSettingsAsync();
            var  tasks       = new List<Task>();
            // The blacklist is applied again here, so entries added after the preset was recorded
            // are not written.
            var  allFiltered = FilterBlacklist(settings, preset.Parameters);
            foreach (var p in allFiltered)
            {
                // The address is resolved through the current menu, so a renamed menu parameter is
                // still reached. Parameters the session does not expose are skipped silently.
                var address = GetParameterAddress(stateClient.Menu.Value, p);
                if (helper.PropertyExists(address))
                    tasks.Add(helper.WriteAsync(address, p.Value));
            }
            // Writes run concurrently. If any write fails, awaiting WhenAll throws and the catch
            // shows the error toast.
            await Task.WhenAll(tasks);

            _logger.LogInformation("Applied preset {preset}", preset.Name);
            await _toasts.DisplayToast(new Toast
            {
                Style = BootstrapStyle.Success,
                Message = $"Preset '{preset.Name}' applied succesfully",
            });
        }
        catch (Exception ex)
        {
            /* Something went wrong while applying the preset */
            _logger.LogError(ex, "Something went wrong while applying preset {preset}", preset.Name);
            await _toasts.DisplayToast(new Toast
            {
                Style = BootstrapStyle.Danger,
                Author = "Something went wrong",
                Message = $"{ex.GetType()}: {ex.Message}",
                AutoHideMilliseconds = null,
            });
        }
    }

    /// <summary>
    /// Unlike AddMissingParameters, this throws when there is no session. It replaces
    /// preset.Parameters wholesale and persists nothing, so the caller must save the preset
    /// afterwards.
    /// </summary>
    public async Task RecordStateAsync(Preset preset, StateHubClient stateClient)
    {
        if (!stateClient.Joined)
            throw new ApplicationException("No OSC session available");

        var                  session = stateClient.Session;
        Shared.StateModel    state   = session.State;
        MenuDescriptor       menu    = stateClient.Menu.Value;
        var                  settings = await LoadSettingsAsync();
        var                  helper   = new ExpressionsParameterHelper(stateClient);

        // A single property that cannot be read as a float aborts the whole recording.
        var parameters = state.Properties.Keys
            .Where(x => x.StartsWith("/avatar/parameters/"))
            .Select(x => new PresetParameter
            {
                Name = helper.GetPropertyName(x),
                Value = helper.ReadFloat(x)
                    ?? throw new ApplicationException($"Unable to read property '{x}'")
            })
            .ToList();


        // Without a menu descriptor every parameter is kept. With one, only parameters reachable
        // from some menu control survive.
        if (menu != null)
        {
            MapMenu(parameters, menu);
            /* Remove entries that do not exist in the menu descriptor */
            parameters.RemoveAll(x => x.Menus.Count == 0);
        }

        parameters = FilterBlacklist(settings, parameters).ToList();
        preset.Parameters = parameters;
    }

    /// <summary>
    ///     Add parameter values that exist in the avatar, but are not yet captured in the preset, to the preset
    /// </summary>
    /// <param name="preset">Preset parameter will be recorded in</param>
    /// <param name="stateClient">StateClient instance</param>
    /// <returns>Number of parameters added</returns>
    public async Task<int> AddMissingParameters(Preset preset, StateHubClient stateClient)
    {
        // Returns 0 instead of throwing when no session is joined.
        if (!stateClient.Joined)
            return 0;

        var               session  = stateClient.Session;
        Shared.StateModel state    = session.State;
        MenuDescriptor    menu     = stateClient.Menu.Value;
        var               settings = await LoadSettingsAsync();
        var               helper   = new ExpressionsParameterHelper(stateClient);

        // Existing entries are resolved to addresses the same way ApplyPresetAsync resolves them,
        // so Except skips parameters the preset already holds.
        var ignored = preset.Parameters.Select(x => GetParameterAddress(menu, x));
        var parameters = state.Properties.Keys
            .Where(x => x.StartsWith("/avatar/parameters/"))
            .Except(ignored)
            .Select(x => new PresetParameter
            {
                Name = helper.GetPropertyName(x),
                Value = helper.ReadFloat(x)
                    ?? throw new ApplicationException($"Unable to read property '{x}'")
            })
            .ToList();

        if (menu != null)
        {
            MapMenu(parameters, menu);
            /* Remove entries that do not exist in the menu descriptor */
            parameters.RemoveAll(x => x.Menus.Count == 0);
        }

        parameters = FilterBlacklist(settings, parameters).ToList();
        // New entries are appended after the existing ones, in the session's key order.
        preset.Parameters.AddRange(parameters);

        if (parameters.Count == 0)
            return 0;

        _logger.LogDebug(
            "Added {count} missing parameters to preset {preset}: {parameters}", 
            parameters.Count, 
            preset.Name, 
            parameters.Select(x => x.Name).Join(", ")
        );
        return parameters.Count;
    }

    /// <summary>
    /// Names starting with "Go/" followed by at least one character are never recorded or applied,
    /// whatever the settings say.
    /// </summary>
    private static readonly Regex[] DefaultBlacklist = {
        new("^Go/.+", RegexOptions.Compiled)
    };

    private static void MapMenu(List<PresetParameter> parameters, MenuDescriptor menu)
    {
        // Parameter names must be unique, because ToDictionary throws on a duplicate key.
        var byName = parameters.ToDictionary(x => x.Name);

        foreach (var (path, _, control) in menu.Walk())
        {
            // Paths are stored with rich text stripped, and GetParameterName later passes these
            // stripped paths to menu.Find.
            var pathList = path.Select(MenuExtensions.StripRichText).ToList();

            // Control parameter names are sanitized so that whitespace becomes underscores, which
            // lets them match the names read from the session.
            if (control.Parameter != null && byName.TryGetValue(SanitizeParameter(control.Parameter), out var param))
                param.Menus.Add(new PresetParameterMenu
                {
                    Path = pathList,
                });

            // The slot index is saved as SubParam so GetParameterName can find the same
            // sub-parameter later. Null slots are skipped.
            for (var i = 0; i < control.SubParameters.EmptyIfNull().Count; i++)
            {
                var subParam = control.SubParameters[i];
                if (subParam == null)
                    continue;

                if (byName.TryGetValue(SanitizeParameter(subParam), out param))
                    param.Menus.Add(new PresetParameterMenu
                    {
                        Path     = pathList,
                        SubParam = i
                    });
            }
        }
    }

    /// <summary>
    /// For example, a parameter stored as "Hat" whose mapped control now uses "Hat Toggle" resolves
    /// to "/avatar/parameters/Hat_Toggle".
    /// </summary>
    private static string GetParameterAddress(MenuDescriptor menu, PresetParameter parameter)
        => SanitizeParameter($"/avatar/parameters/{GetParameterName(menu, parameter)}");

    /// <summary>
    /// The first mapping whose control still resolves wins. When there is no menu, or no mapping
    /// resolves, the stored Name is used.
    /// </summary>
    private static string GetParameterName(MenuDescriptor menu, PresetParameter parameter)
    {
        if (menu == null)
            return parameter.Name;

        foreach (var map in parameter.Menus)
        {
            var control = menu.Find(map.Path);
            if (control == null) continue;

            if (map.SubParam == null)
            {
                // A mapping to a control without a main parameter falls through to the next
                // mapping.
                if (control.Parameter == null) continue;
                return control.Parameter;
            }

            // ElementAtOrDefault yields null for an out-of-range index, so a shortened
            // SubParameters list moves on to the next mapping.
            if (control.SubParameters?.ElementAtOrDefault(map.SubParam.Value) is { } subParameter)
                return subParameter;
        }

        return parameter.Name;
    }

    private static string SanitizeParameter(string parameter)
        => parameter.ReplaceWhitespace("_");

    /// <summary>
    /// This is a lazy iterator, so the blacklist is evaluated each time the result is enumerated.
    /// Callers therefore materialize it with ToList.
    /// </summary>
    private static IEnumerable<PresetParameter> FilterBlacklist(
        PresetSettings                settings,
        IEnumerable<PresetParameter>  parameters
    ) {
        foreach (var parameter in parameters)
        {
            if (DefaultBlacklist.Any(x => x.IsMatch(parameter.Name)))
                continue;

            if (settings.Blacklist.Any(x => MatchBlacklist(parameter, x)))
                continue;

            yield return parameter;
        }
    }

    private static bool MatchBlacklist(PresetParameter parameter, PresetsBlacklistItem blacklist)
    {
        // A Parameter rule matches the name with Like. A Menu rule matches only if every menu
        // path, joined with "/", matches, so a parameter with no menus is never excluded by a menu
        // rule. Any other type throws.
        return blacklist.Type switch {
            PresetBlacklistItemType.Parameter => parameter.Name.Like(blacklist.Expression),
            PresetBlacklistItemType.Menu =>
                parameter.Menus.Count != 0
                && parameter.Menus.All(x => string.Join("/", x.Path).Like(blacklist.Expression)),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
