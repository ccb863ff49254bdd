/*
 * Defines a contract with one parameterless asynchronous method, RunAsync, returning a Task.
 */
namespace Zenvolin.VRC.OSCLink.App.Common;

public interface IAsyncStartupService
{
    Task RunAsync();
}
