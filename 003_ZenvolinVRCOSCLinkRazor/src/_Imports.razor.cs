/*
 * Declares _Imports, whose only method, Execute, has an empty body.
 */
namespace Zenvolin.VRC.OSCLink.Razor
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
