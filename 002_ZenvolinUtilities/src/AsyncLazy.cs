/*
 * Concrete lazies that supply the base classes' abstract work from a delegate: a factory taking
 * state and a token, a factory taking only a token, or an action that yields no value.
 */
namespace Zenvolin.Utilities;

public class AsyncLazy<TState, T>
	: AsyncLazyBase<TState, T>
{
	/// <summary>
	/// Left null when built from a ready value; the base then already holds a completed task, so
	/// the factory is never called.
	/// </summary>
	private readonly Func<TState, CancellationToken, Task<T>> factory = null!;

	public AsyncLazy(Func<TState, CancellationToken, Task<T>> factory) => this.factory = factory;

	public AsyncLazy(T value) : base(value) { }

	protected override Task<T> CreateValueAsync(TState state, CancellationToken cancellationToken = default)
		=> factory(state, cancellationToken);
}

public class AsyncLazy<T>
	: AsyncLazyBase<T>
{
	private readonly Func<CancellationToken, Task<T>> factory = null!;

	public AsyncLazy(Func<CancellationToken, Task<T>> factory) => this.factory = factory;

	public AsyncLazy(T value) : base(value) { }
	
	protected override Task<T> CreateValueAsync(CancellationToken cancellationToken = default)
		=> factory(cancellationToken);
}

public class AsyncLazy(Func<CancellationToken, Task> action)
	: AsyncLazyBase
{
	protected override Task Action(CancellationToken cancellationToken = default)
		=> action(cancellationToken);
}
