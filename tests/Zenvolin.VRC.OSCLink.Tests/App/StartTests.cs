/*
 * Checks app start-up in two ways. Every service that a component of the app or Razor assembly
 * injects has to resolve from the app's own registrations under scope validation. Starting the app
 * has to leave a migrated, empty database file on disk.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.VRC.OSCLink.App;
using Zenvolin.VRC.OSCLink.App.Data;
using Zenvolin.VRC.OSCLink.Razor.Layout;

namespace Zenvolin.VRC.OSCLink.Tests.App;

public class StartTests : AppTestContext
{
    [Fact]
    public async Task EveryServiceThePagesInject_ResolvesWithScopeValidation()
    {
        // The components' services: the app's, joined as the BlazorWebView joins them, and the
        // renderer's (JS runtime, navigation) from the test context.
        IServiceCollection services = new ServiceCollection();
        // Copies every descriptor into a new collection, so a provider can be built with
        // ValidateScopes turned on.
        foreach (var descriptor in Services)
            services.Add(descriptor);
        await using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true });
        // Resolving from a scope lets scoped services resolve, while validation still rejects
        // scoped services taken from the root.
        await using var scope = provider.CreateAsyncScope();

        // Gathers the property type of every [Inject] property, public or not, on closed component
        // types. Distinct means each type is resolved once.
        var injected = new[] { typeof(MauiProgram).Assembly, typeof(MainLayout).Assembly }
            .SelectMany(x => x.GetTypes())
            .Where(x => x.IsAssignableTo(typeof(IComponent)) && !x.ContainsGenericParameters)
            .SelectMany(x => x.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(x => x.IsDefined(typeof(InjectAttribute)))
            .Select(x => x.PropertyType)
            .Distinct()
            .ToList();

        // Without this check, an empty list would let Assert.All pass without testing anything.
        Assert.NotEmpty(injected);
        Assert.All(injected, type => Assert.NotNull(scope.ServiceProvider.GetRequiredService(type)));
    }

    [Fact]
    public async Task Start_CreatesAndMigratesTheDatabase()
    {
        await using var db = await App.Services.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContextAsync();

        // The connection's DataSource is the database file path.
        Assert.True(File.Exists(db.Database.GetDbConnection().DataSource));
        Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        Assert.Equal(0, await db.Presets.CountAsync());
    }
}
