/*
 * Stores, records and applies avatar parameter presets, creating a short-lived EF Core context for
 * each database call. Recording and topping up a preset both read every "/avatar/parameters/"
 * property from the live session state. When a menu is known, they attach the menu paths each
 * parameter is bound to and drop parameters with no binding, then pass the result through the
 * built-in and user blacklists. Applying goes the other way: each stored parameter is resolved
 * back to an address, preferring the name found at its recorded menu path, and the writes run
 * concurrently. Blacklist settings are reloaded on every record, top-up and apply.
 */
using System.Text.RegularExpressions;
using CommunityToolkit.HighPerformance.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.Utilities.Formatting;
using Zenvolin.VRC.OSCLink.App.Data;
using Zenvolin.VRC.OSCLink.App.Data.Common;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;
using Zenvolin.VRC.OSCLink.Shared.Extensions;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.App.Services.Presets;

[Transient]
public class PresetsService
{
    /// <summary>
    /// Built-in exclusion checked before the user blacklist: any name starting with "Go/" followed
    /// by at least one character is never recorded or applied, whatever the settings say.
    /// </summary>
    private static readonly Regex[] DefaultBlacklist = new[]
    {
        new Regex("^Go/.+", RegexOptions.Compiled)
    };
    
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
    private readonly ILogger<PresetsService> _logger;
    private readonly ToastService _toasts;

    public PresetsService(IDbContextFactory<AppDbContext> dbf, ToastService toasts, ILogger<PresetsService> log)
    {
        _dbContextFactory = dbf;
        _toasts = toasts;
        _logger = log;
    }

    public async Task<PresetSettings> LoadSettingsAsync()
    {
        await using AppDbContext db = await _dbContextFactory.CreateDbContextAsync();

        // The global settings row is the one tied to neither an avatar nor a category; if none
        // exists, a fresh default instance is returned without being added to the database.
        PresetSettings? settings = await db.PresetSettings.FirstOrDefaultAsync(x =>
            x.Avatar == null && x.Category == null);

        return settings ?? new PresetSettings();
    }

    public async Task SaveSettingsAsync(PresetSettings model)
    {
        await using AppDbContext db = await _dbContextFactory.CreateDbContextAsync();

        // The model usually comes from another, already disposed context, so Update attaches it to
        // this one before saving.
        db.PresetSettings.Update(model);
        await db.SaveChangesAsync();
    }

    public async Task<List<Preset>> LoadPresetsAsync(string avatarId)
    {
        await using AppDbContext db = await _dbContextFactory.CreateDbContextAsync();

        return await db.Presets
            .Where(x => x.Avatar.Id == avatarId) // Only for the current avatar
            .OrderBy(x => x.Order) // Sorted by order
            .ToListAsync();
    }

    public async Task DeletePresetAsync(Preset preset)
    {
        await using AppDbContext db = await _dbContextFactory.CreateDbContextAsync();

        db.Presets.Remove(preset);
        await db.SaveChangesAsync();
    }

    public async Task SavePresetsAsync(string avatarId, IEnumerable<Preset> presets)
    {
        await using AppDbContext db = await _dbContextFactory.CreateDbContextAsync();

        var avatar = new Avatar(avatarId);
        // New presets continue after the highest existing order for this avatar. The nullable cast
        // makes MaxAsync yield null instead of throwing when the avatar has no presets, which
        // gives 0. Example: existing orders 1, 2 and 5 plus two new presets with Order 0 get 6 and
        // 7; presets with a nonzero order keep it.
        int order = await db.Presets
            .Where(x => x.Avatar.Id == avatarId)
            .MaxAsync(x => (int?)x.Order) ?? 0;
        foreach (Preset p in presets)
        {
            p.Avatar = avatar;
            if (p.Order == 0)
                p.Order = ++order;
            db.Update(p);
        }
        
        await db.SaveChangesAsync();
    }

    public async Task ApplyPresetAsync(Preset preset, StateHubClient stateClient)
    {
        var helper = new ExpressionsParameterHelper(stateClient);
        try
        {
            List<Task> tasks = new List<Task>();
      
            // Settings are read on each apply, so blacklist edits take effect immediately.
            PresetSettings blacklist = await LoadSettingsAsync();

            foreach (PresetParameter parameter in FilterBlacklist(blacklist, preset.Parameters))
            {
                var param = GetParameterAddress(stateClient.Menu.Value, parameter);
                // Parameters whose resolved address is not in the current session state are
                // skipped silently instead of failing the whole preset.
                if (helper.PropertyExists(param))
                {
                    tasks.Add(helper.WriteAsync(param, parameter.Value));
                }
            }
            // The writes run concurrently; a failure in any of them lands in the catch below and
            // is shown as a toast, so the caller never sees the exception.
            await Task.WhenAll(tasks);
            
            _logger.LogInformation("Applied preset {preset}", preset.Name);

            await _toasts.DisplayToast(new Toast
            {
                Style = BootstrapStyle.Success,
                Message = $"Preset '{preset.Name}' applied succesfully",
            });
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Something went wrong while applying preset {preset}", preset.Name);
            await _toasts.DisplayToast(new Toast
            {
                Author = "Something went wrong",
                AutoHideMilliseconds = null,
                Style = BootstrapStyle.Danger,
                Message = $"{e.GetType()}: {e.Message}",
            });
        }
    }

    public async Task RecordStateAsync(Preset preset, StateHubClient stateClient)
    {
        if (!stateClient.Joined)
            throw new ApplicationException("No OSC session available");

        var state = stateClient.Session.State;
        MenuDescriptor? menu = stateClient.Menu.Value;

        PresetSettings blacklist = await LoadSettingsAsync();
        
        var helper = new ExpressionsParameterHelper(stateClient);
        // If any property cannot be read as a float, the exception aborts the whole recording; the
        // preset is untouched because its parameters are only replaced at the end.
        List<PresetParameter> parameters = state.Properties.Keys
            .Where(x => x.StartsWith("/avatar/parameters/"))
            .Select(x => new PresetParameter
            {
                Name = helper.GetPropertyName(x),
                Value = helper.ReadFloat(x) ?? throw new ApplicationException($"Unable to read property '{x}'"),
            })
            .ToList();

        // Without a menu, the binding step and the unbound filter are skipped, so every parameter
        // is kept, and MenuPath blacklist entries cannot match because Menus stays empty.
        if (menu != null)
        {
            MapMenu(parameters, menu);
            // Remove parameters not bound to a menu
            parameters.RemoveAll(x => x.Menus.Count == 0);
        }

        parameters = FilterBlacklist(blacklist, parameters).ToList();

        preset.Parameters = parameters;
    }

    public async Task<int> AddMissingParameters(Preset preset, StateHubClient stateClient)
    {
        if (!stateClient.Joined)
            throw new ApplicationException("No OSC session available");

        var state = stateClient.Session.State;
        MenuDescriptor? menu = stateClient.Menu.Value;

        PresetSettings blacklist = await LoadSettingsAsync();
        
        var helper = new ExpressionsParameterHelper(stateClient);
        // Existing entries are turned into addresses the same way ApplyPresetAsync does. The
        // comparison in Except is an exact string match and also removes duplicate keys.
        IEnumerable<string> setParametersAddresses = preset.Parameters.Select(x => GetParameterAddress(menu, x));
        List<PresetParameter> missingParameters = state.Properties.Keys
            .Where(x => x.StartsWith("/avatar/parameters/"))
            .Except(setParametersAddresses)
            .Select(x => new PresetParameter
            {
                Name = helper.GetPropertyName(x),
                Value = helper.ReadFloat(x) ?? throw new ApplicationException($"Unable to read property '{x}'"),
            })
            .ToList();

        if (menu != null)
        {
            MapMenu(missingParameters, menu);
            // Remove parameters not bound to a menu
            missingParameters.RemoveAll(x => x.Menus.Count == 0);
        }

        missingParameters = FilterBlacklist(blacklist, missingParameters).ToList();
        
        // Adding an empty list is harmless, so the count check can come after.
        preset.Parameters.AddRange(missingParameters);
        if (missingParameters.Count == 0)
            return 0;

        _logger.LogDebug(
            "Added {count} missing parameters to preset {preset}: {parameters}", 
            missingParameters.Count, 
            preset.Name,
            missingParameters.Select(x => x.Name).Join(", "));
        return missingParameters.Count;
    }

    private static void MapMenu(List<PresetParameter> parameters, MenuDescriptor menu)
    {
        // ToDictionary throws if two parameters share a name.
        var presetMap = parameters.ToDictionary(x => x.Name);
        foreach ((var path, _, MenuControl c) in menu.Walk())
        {
            // Rich text is stripped so that stored paths hold plain text, and GetParameterName can
            // later look them up with menu.Find.
            var plainPath = path.Select(MenuExtensions.StripRichText).ToList();
            // Menu parameter names are sanitized the same way as addresses, so names with spaces
            // still match.
            if (c.Parameter != null && presetMap.TryGetValue(SanitizeParameter(c.Parameter), out PresetParameter? param))
            {
                param.Menus.Add(new PresetParameterMenu
                {
                    Path = plainPath,
                });
            }
            // Each sub-parameter slot records its index. This lets one control bind a parameter
            // more than once, and GetParameterName can pick the same slot later.
            for (int index = 0; index < c.SubParameters.EmptyIfNull().Count; index++)
            {
                string? subParameter = c.SubParameters[index];
                if (subParameter != null &&
                    presetMap.TryGetValue(SanitizeParameter(subParameter), out param)
                   )
                {
                    param.Menus.Add(new PresetParameterMenu
                    {
                        Path = plainPath,
                        SubParam = index,
                    });
                }
            }
        }
    }

    private static string GetParameterAddress(MenuDescriptor? menu, PresetParameter parameter) =>
        SanitizeParameter($"/avatar/parameters/{GetParameterName(menu, parameter)}");

    /// <summary>
    /// Returns the parameter name from the first recorded path that still resolves to a control
    /// with a value in the matching slot. It falls back to the stored name when there is no menu,
    /// no path resolves or every slot is empty. Example: a control at the recorded path whose
    /// parameter is "My Hat" gives "/avatar/parameters/My_Hat" after sanitizing.
    /// </summary>
    private static string GetParameterName(MenuDescriptor? menu, PresetParameter parameter)
    {
        if (menu == null)
            return parameter.Name;
        
        foreach (PresetParameterMenu parameterMenu in parameter.Menus)
        {
            MenuControl? control = menu.Find(parameterMenu.Path);
            if (control == null)
                continue;
            
            if (parameterMenu.SubParam == null)
            {
                if (control.Parameter != null)
                    return control.Parameter;
            }
            else
            {
                if (control.SubParameters?.ElementAtOrDefault(parameterMenu.SubParam.Value) is { } subParam)
                    return subParam;
            }
        }
        return parameter.Name;
    }

    private static string SanitizeParameter(string parameter) => parameter.ReplaceWhitespace("_");
    

    /// <summary>
    /// Filtering is lazy; callers materialize it with ToList, and the user blacklist is scanned
    /// once for each parameter.
    /// </summary>
    private static IEnumerable<PresetParameter> FilterBlacklist(PresetSettings settings, IEnumerable<PresetParameter> parameters)
    {
        foreach (PresetParameter parameter in parameters)
        {
            if (DefaultBlacklist.Any(x => x.IsMatch(parameter.Name)))
                continue;

            bool matchesBlacklist = settings.Blacklist
                .Any(x => MatchBlacklist(parameter, x));
            if (!matchesBlacklist)
                yield return parameter;
        }
    }

    /// <summary>
    /// A MenuPath entry matches only when every menu binding, with its path joined by "/", matches
    /// the expression. A parameter with no bindings never matches. Example: bound under
    /// "Outfits/Hat" and "Quick/Hat", with an expression matching only the first, the parameter is
    /// kept. An unknown type throws, which ends the filtering enumeration.
    /// </summary>
    private static bool MatchBlacklist(PresetParameter parameter, PresetsBlacklistItem blacklist) =>
        blacklist.Type switch
        {
            PresetBlacklistItemType.ParameterName => parameter.Name.Like(blacklist.Expression),
            PresetBlacklistItemType.MenuPath => parameter.Menus.Count != 0 &&
                                                parameter.Menus
                                                    .All(x => x.Path.Join("/").Like(blacklist.Expression)),
            _ => throw new ArgumentOutOfRangeException(),
        };
}
