/*
 * Async queue contract for token-taking work delegates, with start, stop and clear.
 */
namespace IXRORA.Common.TaskQueue;

public interface ITaskQueue
{
    int Count { get; }
    bool IsRunning { get; }

    /// <summary>
    /// Returns a work item paired with its stored token.
    /// </summary>
    ValueTask<Tuple<Func<CancellationToken, ValueTask>, CancellationToken>>
        DequeueAsync(CancellationToken cancellationToken);

    Task EnqueueAsync(Func<CancellationToken, ValueTask> workItem, CancellationToken cancellation);
    Task StartAsync();
    Task StopAsync();

    Task ClearQueue();
}
