using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenvolin.DependencyInjection.Extensions.Builders;

/// <summary>
/// An interface for building an <see cref="IServiceCollection"/> using assembly scanning.
/// </summary>
public interface IServiceLocator : IServiceRegistrationBuilder
{
    /// <summary>
    /// Filters the query using the given function.
    /// </summary>
    /// <param name="query"></param>
    /// <returns></returns>
    IServiceLocator Filter(Func<IQueryable<Type>, IQueryable<Type>> query);

    /// <summary>
    /// Returns all found types.
    /// </summary>
    /// <returns></returns>
    IEnumerable<Type> GetTypes();
}
