/*
 * Runs a subclass's creation or action code at most once per instance and hands every caller the
 * same task. Each class keeps a volatile task field. The first caller that finds it null takes the
 * lock, checks again, and stores a Task.Run wrapper, so later callers get that task whether it is
 * pending, completed or faulted. SetValue overwrites the field with an already completed task.
 */
using System.Diagnostics.CodeAnalysis;

namespace Zenvolin.Utilities;

public abstract class AsyncLazyBase<TState, T>
{
	private readonly Lock _syncRoot = new();
	private volatile Task<T>? _task;

	protected AsyncLazyBase() { }
	protected AsyncLazyBase(T value) : this() => SetValue(value);

	/// <summary>
	/// False while the task is still running, or if it faulted or was canceled.
	/// </summary>
	public bool IsValueCreated => _task is { IsCompletedSuccessfully: true };

	/// <summary>
	/// Only the first call's state and token are used; later calls return the stored task and
	/// ignore their arguments.
	/// </summary>
	public Task<T> GetValueAsync(TState state, CancellationToken cancellationToken = default)
		=> EnsureTaskCreated(state, cancellationToken);

	protected abstract Task<T> CreateValueAsync(TState state, CancellationToken cancellationToken = default);

	public void SetValue(T value)
		=> _task = Task.FromResult(value);

	[MemberNotNull(nameof(_task))]
	private Task<T> EnsureTaskCreated(TState state, CancellationToken cancellationToken = default)
	{
		if (_task is not null)
			return _task;

		using (_syncRoot.EnterScope())
		{
			// Another thread may have stored a task while this one waited for the lock.
			if (_task is not null)
				return _task;

			// If the token is already canceled, Task.Run returns a canceled task, and that task
			// stays stored for all later calls.
			return _task = Task.Run(() => CreateValueAsync(state, cancellationToken), cancellationToken);
		}
	}
}

public abstract class AsyncLazyBase<T>
{
	private readonly Lock _syncRoot = new();
	private volatile Task<T>? _task;

	protected AsyncLazyBase() { }
	protected AsyncLazyBase(T value) : this() => SetValue(value);

	public bool IsValueCreated => _task is { IsCompletedSuccessfully: true };

	public Task<T> GetValueAsync(CancellationToken cancellationToken = default)
		=> EnsureTaskCreated(cancellationToken);

	protected abstract Task<T> CreateValueAsync(CancellationToken cancellationToken = default);

	public void SetValue(T value)
		=> _task = Task.FromResult(value);

	private Task<T> EnsureTaskCreated(CancellationToken cancellationToken = default)
	{
		if (_task is not null)
			return _task;

		using (_syncRoot.EnterScope())
		{
			if (_task is not null)
				return _task;
			
			return _task = Task.Run(() => CreateValueAsync(cancellationToken), cancellationToken);
		}
	}
}

public abstract class AsyncLazyBase
{
	private readonly Lock _syncRoot = new();
	private volatile Task? _task;

	public bool IsCompleted => _task is { IsCompletedSuccessfully: true };

	public Task RunAsync(CancellationToken cancellationToken = default)
		=> EnsureTaskCreated(cancellationToken);

	protected abstract Task Action(CancellationToken cancellationToken = default);

	private Task EnsureTaskCreated(CancellationToken cancellationToken = default)
	{
		if (_task is not null)
			return _task;

		using (_syncRoot.EnterScope())
		{
			if (_task is not null)
				return _task;

			return _task = Task.Run(() => Action(cancellationToken), cancellationToken);
		}
	}
}
