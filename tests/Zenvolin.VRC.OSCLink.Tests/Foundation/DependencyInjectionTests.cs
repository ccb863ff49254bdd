/*
 * Tests the attribute-driven registration library. RunServiceBuilders finds classes marked with
 * lifetime attributes and registers them with those lifetimes. AsInterfaces registers a class only
 * under its interfaces. AddFactory wires each IServiceFactory<T> that a class implements to its
 * own Create. InvokeAsync calls a method, fills its other parameters from a provider and awaits
 * the task's result.
 */
using Microsoft.Extensions.DependencyInjection;
using Zenvolin.DependencyInjection.Extensions;
using Zenvolin.DependencyInjection.Extensions.Attributes;
using Zenvolin.DependencyInjection.Extensions.Builders;

namespace Zenvolin.VRC.OSCLink.Tests.Foundation;

public interface ITestGreeter { string Greet(); }

/// <summary>
/// Because AsInterfaces is set, this class is registered as ITestGreeter only, never under its own
/// type.
/// </summary>
[Singleton(AsInterfaces = true)]
public class TestGreeter : ITestGreeter { public string Greet() => "hi"; }

[Scoped]
public class TestScopedService;

[Transient]
public class TestTransientService;

/// <summary>
/// The test expects exactly one descriptor for this Enumerable-marked class.
/// </summary>
[Singleton(Enumerable = true)]
public class TestEnumerableService;

/// <summary>
/// Carries two lifetime attributes, so a lifetime filter can be tested against a type that matches
/// it only in part.
/// </summary>
[Scoped, Transient]
public class TestTwiceMarkedService;

/// <summary>
/// Implements both factory interfaces explicitly, so each Create can be reached only through its
/// own interface.
/// </summary>
public class TestTwoServicesFactory : IServiceFactory<TestScopedService>, IServiceFactory<TestTransientService>
{
    TestScopedService IServiceFactory<TestScopedService>.Create() => new();
    TestTransientService IServiceFactory<TestTransientService>.Create() => new();
}

public class DependencyInjectionTests
{
    [Fact]
    public void RunServiceBuilders_RegistersAttributeMarkedClassesWithTheirLifetimes()
    {
        var services = new ServiceCollection().RunServiceBuilders();

        Assert.Contains(services, x => x.ServiceType == typeof(ITestGreeter) && x.ImplementationType == typeof(TestGreeter) && x.Lifetime == ServiceLifetime.Singleton);
        Assert.DoesNotContain(services, x => x.ServiceType == typeof(TestGreeter));
        Assert.Contains(services, x => x.ServiceType == typeof(TestScopedService) && x.Lifetime == ServiceLifetime.Scoped);
        Assert.Contains(services, x => x.ServiceType == typeof(TestTransientService) && x.Lifetime == ServiceLifetime.Transient);
        Assert.Single(services, x => x.ServiceType == typeof(TestEnumerableService));
        // The predicate keeps ServiceAttribute instances whose Lifetime is Transient. The type is
        // returned because its [Transient] matches, although its [Scoped] does not.
        Assert.Equal([typeof(TestTwiceMarkedService)], new[] { typeof(TestTwiceMarkedService) }.FindServices().WithAttribute<ServiceAttribute>(x => x.Lifetime == ServiceLifetime.Transient).GetTypes());
    }

    [Fact]
    public void AddFactory_MakesEachServiceWithItsOwnCreate()
    {
        // Both services get the lifetime passed to AddFactory, Transient, whatever their names
        // suggest.
        var provider = new ServiceCollection().AddFactory<TestTwoServicesFactory>(ServiceLifetime.Transient).BuildServiceProvider();

        Assert.IsType<TestScopedService>(provider.GetRequiredService<TestScopedService>());
        Assert.IsType<TestTransientService>(provider.GetRequiredService<TestTransientService>());
    }

    /// <summary>
    /// The caller supplies the first argument and the provider supplies the greeter. Task.Yield
    /// makes the method finish asynchronously.
    /// </summary>
    private static async Task<int> AddLaterAsync(int a, ITestGreeter greeter)
    {
        await Task.Yield();
        return a + greeter.Greet().Length;
    }

    [Fact]
    public async Task InvokeAsync_ReturnsTheResultOfAnAsyncMethod_AndInjectsServices()
    {
        var provider = new ServiceCollection().AddSingleton<ITestGreeter, TestGreeter>().BuildServiceProvider();
        var method = typeof(DependencyInjectionTests).GetMethod(nameof(AddLaterAsync), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!;

        // 40 plus the length of "hi", which is 2, gives 42. The method is called once through a
        // static MethodInfo with a null target and once through a delegate.
        Assert.Equal(42, await method.InvokeAsync(null, provider, 40));
        Assert.Equal(42, await ((Func<int, ITestGreeter, Task<int>>)AddLaterAsync).InvokeAsync(provider, 40));
    }
}
