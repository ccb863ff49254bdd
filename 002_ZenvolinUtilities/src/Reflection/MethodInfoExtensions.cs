/*
 * Rebuilds a generic method with new type arguments by returning to its generic definition first.
 * A closed method such as M<int> can therefore become M<string>. The generic overloads pass one to
 * four types.
 */
using System.Reflection;

namespace Zenvolin.Utilities.Reflection;

public static class MethodInfoExtensions
{
    /// <summary>
    /// Recasts the generic parameters of the method info
    /// </summary>
    public static MethodInfo Recast(this MethodInfo self, params Type[] types) => 
        self.GetGenericMethodDefinition().MakeGenericMethod(types);
    public static MethodInfo Recast<T>(this MethodInfo self) => self.Recast(typeof(T));
    public static MethodInfo Recast<T1, T2>(this MethodInfo self) => self.Recast(typeof(T1), typeof(T2));
    public static MethodInfo Recast<T1, T2, T3>(this MethodInfo self) => self.Recast(typeof(T1), typeof(T2), typeof(T3));
    public static MethodInfo Recast<T1, T2, T3, T4>(this MethodInfo self) => 
        self.Recast(typeof(T1), typeof(T2), typeof(T3), typeof(T4));
}
