/*
 * Defines a contract with one parameterless synchronous method, Run, that returns nothing.
 */
namespace Zenvolin.VRC.OSCLink.App.Common;

public interface IStartupService
{
    void Run();
}
