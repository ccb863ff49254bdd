using System.Diagnostics;
using System.Reflection;

namespace Zenvolin.DependencyInjection.Extensions
{
    /// <summary>
    /// Provides support for invoking methods with support
    /// for service injection.
    /// </summary>
    [DebuggerStepThrough]
    public static class InvokeExtensions
    {
        /// <summary>
        /// Invokes a <see cref="MethodInfo"/> with dependency injection support.
        /// Parameters of the method that are not provided in <paramref name="args"/>
        /// are injected from the <see cref="IServiceProvider"/>.
        /// </summary>
        /// <param name="method">The method to invoke.</param>
        /// <param name="target">The instance on which the method will be invoked.
        /// This value is automatically set to <see langword="null"/> if it's a static method.</param>
        /// <param name="services">The <see cref="IServiceProvider"/> used to inject services
        /// into parameters of the method.</param>
        /// <param name="args">An optional array of arguments provided explicitly
        /// to the method. Parameters matching types in this array are not injected
        /// from the <see cref="IServiceProvider"/>.</param>
        /// <returns>The return value of the invoked method, or <see langword="null"/> if the method returns void.</returns>
        public static object? Invoke(this MethodInfo method, object? target, IServiceProvider services, params object?[] args)
        {
            if (method.IsStatic)
                target = null;

            // Every parameter is filled in declaration order; an explicit argument wins when its
            // runtime type is assignable to the parameter type, otherwise the container must
            // supply it.
            args = [.. method.GetParameters().Select(x => x.ParameterType).MapServices(services, args)];

            return method.Invoke(target, args);
        }

        /// <summary>
        /// Invokes a <see cref="MethodInfo"/> with dependency injection support and awaits the result.
        /// Parameters of the method that are not provided in <paramref name="args"/>
        /// are injected from the <see cref="IServiceProvider"/>.
        /// </summary>
        /// <param name="method">The method to invoke.</param>
        /// <param name="target">The instance on which the method will be invoked.
        /// This value is automatically set to <see langword="null"/> if it's a static method.</param>
        /// <param name="services">The <see cref="IServiceProvider"/> used to inject services
        /// into parameters of the method.</param>
        /// <param name="args">An optional array of arguments provided explicitly
        /// to the method. Parameters matching types in this array are not injected
        /// from the <see cref="IServiceProvider"/>.</param>
        /// <returns>A task that represents the asynchronous operation, containing the return value of the
        /// invoked method if it returns a value; otherwise, <see langword="null"/> if the method returns
        /// void or a non-generic Task.</returns>
        public static Task<object?> InvokeAsync(this MethodInfo method, object? target, IServiceProvider services, params object?[] args)
        {
            if (method.IsStatic)
                target = null;

            args = [.. method.GetParameters().Select(x => x.ParameterType).MapServices(services, args)];

            var result = method.Invoke(target, args);
            // A returned Task is awaited and unwrapped, so a Task<int> method yields the boxed int
            // and a plain Task yields null; any other result is wrapped as completed.
            return result is Task task
                ? Await(task, method.ReturnType)
                : Task.FromResult(result);
        }

        /// <summary>
        /// Invokes a <see cref="Delegate"/> with dependency injection support.
        /// Parameters of the delegate that are not provided in <paramref name="args"/>
        /// are injected from the <see cref="IServiceProvider"/>.
        /// </summary>
        /// <param name="delegate">The delegate to invoke.</param>
        /// <param name="services">The <see cref="IServiceProvider"/> used to inject services
        /// into parameters of the delegate.</param>
        /// <param name="args">An optional array of arguments provided explicitly
        /// to the delegate. Parameters matching types in this array are not injected
        /// from the <see cref="IServiceProvider"/>.</param>
        /// <returns>The return value of the invoked delegate, or <see langword="null"/> if the method returns void.</returns>
        public static object? Invoke(this Delegate @delegate, IServiceProvider services, params object?[] args)
        {
            // Parameters come from the delegate's target method, so a closed delegate over an
            // instance still lists only the visible parameters.
            args = [.. @delegate.Method.GetParameters().Select(x => x.ParameterType).MapServices(services, args)];

            return @delegate.DynamicInvoke(args);
        }

        /// <summary>
        /// Invokes a <see cref="Delegate"/> with dependency injection support and awaits the result.
        /// Parameters of the delegate that are not provided in <paramref name="args"/>
        /// are injected from the <see cref="IServiceProvider"/>.
        /// </summary>
        /// <param name="delegate">The delegate to invoke.</param>
        /// <param name="services">The <see cref="IServiceProvider"/> used to inject services
        /// into parameters of the delegate.</param>
        /// <param name="args">An optional array of arguments provided explicitly
        /// to the delegate. Parameters matching types in this array are not injected
        /// from the <see cref="IServiceProvider"/>.</param>
        /// <returns>A task that represents the asynchronous operation, containing the return value of the
        /// invoked delegate if it returns a value; otherwise, <see langword="null"/> if the method returns
        /// void or a non-generic Task.</returns>
        public static Task<object?> InvokeAsync(this Delegate @delegate, IServiceProvider services, params object?[] args)
        {
            args = [.. @delegate.Method.GetParameters().Select(x => x.ParameterType).MapServices(services, args)];

            var result = @delegate.DynamicInvoke(args);
            return result is Task task
                ? Await(task, @delegate.Method.ReturnType)
                : Task.FromResult(result);
        }

        /// <summary>
        /// Invokes a <see cref="ConstructorInfo"/> with dependency injection support.
        /// Parameters of the constructor that are not provided in <paramref name="args"/>
        /// are injected from the <see cref="IServiceProvider"/>.
        /// </summary>
        /// <param name="constructor">The constructor to invoke.</param>
        /// <param name="services">The <see cref="IServiceProvider"/> used to inject services
        /// into parameters of the constructor.</param>
        /// <param name="args">An optional array of arguments provided explicitly
        /// to the constructor. Parameters matching types in this array are not injected
        /// from the <see cref="IServiceProvider"/>.</param>
        /// <returns>An instance of the class created by the constructor.</returns>
        public static object Invoke(this ConstructorInfo constructor, IServiceProvider services, params object?[] args)
        {
            args = [.. constructor.GetParameters().Select(x => x.ParameterType).MapServices(services, args)];

            return constructor.Invoke(args);
        }

        /// <summary>
        /// Maps each <see cref="Type"/> to either a corresponding service from
        /// the <see cref="IServiceProvider"/> or an existing object in <paramref name="args"/>.
        /// </summary>
        /// <param name="types">The collection of types that need to be resolved.</param>
        /// <param name="services">The <see cref="IServiceProvider"/> used to obtain services.</param>
        /// <param name="args">An optional array of pre-existing arguments.
        /// Any type that is assignable from an object in this array will use that object.</param>
        /// <returns>An <see cref="IEnumerable{Object}"/> containing the resolved services or provided arguments.</returns>
        public static IEnumerable<object> MapServices(this IEnumerable<Type> types, IServiceProvider services, params object?[] args)
        {
            // The mapping is lazy; callers spread it into an array so resolution happens once,
            // before the invoke.
            return types.Select(x =>
            {
                // The first matching argument is used for every parameter it fits, so passing one
                // string fills all string parameters with that same object. A null entry in args
                // throws here, because its type is read.
                var index = Array.FindIndex(args, y => y!.GetType().IsAssignableTo(x));
                // With no match the container must resolve the type, and an unregistered type
                // throws instead of passing null.
                return index == -1
                    ? services.GetRequiredService(x)
                    : args[index]!;
            });
        }

        /// <param name="returnType">The declared type, since an async method's task is of an internal Task&lt;T&gt; subclass.</param>
        private static async Task<object?> Await(Task task, Type returnType)
        {
            // The definition of Task<T> itself, or of a generic subclass, counts as a
            // result-carrying task; other generic tasks fall through and yield null.
            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition().IsAssignableTo(typeof(Task<>)))
            {
                // Await<T> is closed over the task's own result type so the typed result can be
                // awaited and boxed to object without knowing T at compile time.
                var m = new Func<Task<object?>, Task<object?>>(Await<object?>)
                    .Method.GetGenericMethodDefinition()
                    .MakeGenericMethod(returnType.GenericTypeArguments);

                // Reflection passes the task object through unchanged, so the Task<T> runtime type
                // must match the closed parameter type.
                return await (Task<object?>)m.Invoke(null, [task])!;
            }

            await task;
            return null;
        }

        private static async Task<object?> Await<T>(Task<T> task)
        {
            return await task;
        }
    }
}
