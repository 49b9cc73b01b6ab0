/*
 * Runs queued async work items one at a time, in FIFO order. EnqueueAsync stores each delegate
 * together with its own token in a bounded BufferBlock. StartAsync loops, receiving and awaiting
 * one item at a time until StopAsync cancels the shared source. Dispose also cancels that source.
 */
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;

namespace IXRORA.Common.TaskQueue
{
    public class TaskQueue : ITaskQueue, IDisposable
    {
        private readonly ILogger<ITaskQueue> _logger;

        /// <summary>
        /// manage a queue of tasks that should be executed after each other
        /// Execution of  a TaskQueue is a blocking part. Therefore this must be used in an Task/Thread context
        /// </summary>
        public TaskQueue(ILogger<ITaskQueue> logger, int capacity = 100)
        {
            _logger = logger;

            var options = new DataflowBlockOptions
            {
                BoundedCapacity = capacity
            };
            _queue = new(options);
        }

        public int Count => _queue.Count;
        /// <summary>
        /// Each entry pairs the work delegate with the token given at enqueue, and that token is
        /// what gets passed to the delegate.
        /// </summary>
        private readonly BufferBlock<Tuple<Func<CancellationToken, ValueTask>, CancellationToken>> _queue;

        /// <summary>
        /// This source is replaced in StartAsync once cancelled, so the queue can be started again
        /// after StopAsync.
        /// </summary>
        private CancellationTokenSource _cts = new();

        public bool IsRunning { get; private set; } = false;

        public async Task ClearQueue()
        {
            _logger.LogInformation("Clearing queue...");
            // Items are received and discarded without being run.
            while (_queue.Count > 0)
            {
                await DequeueAsync(CancellationToken.None);
                _logger.LogInformation("Task removed.");
            }
        }

        public async Task StartAsync()
        {
            if (IsRunning)
                throw new InvalidOperationException("TaskQueue is already running");

            if (_cts.Token.IsCancellationRequested)
                _cts = new();

            IsRunning = true;
            // Waiting in DequeueAsync is cancelled by StopAsync, which raises
            // OperationCanceledException. The loop then exits because the source is cancelled.
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    var workItem = await DequeueAsync(_cts.Token);
                    _logger.LogDebug("Dequeue workitem {cnt}", Count);
                    // The item's own token is not checked before the item runs; the delegate
                    // decides what to do with it.
                    await workItem.Item1.Invoke(workItem.Item2);
                    _logger.LogDebug("item processed");

                }
                catch (OperationCanceledException)
                {
                    _logger.LogDebug("queue item cancelled");
                }
                catch (Exception ex)
                {
                    // A failing item is logged, and the loop keeps processing later items.
                    _logger.LogError(ex, "Error occurred executing task work item.");
                }
            }
            IsRunning = false;
        }

        public async ValueTask<Tuple<Func<CancellationToken, ValueTask>, CancellationToken>> DequeueAsync(
            CancellationToken cancellation)
        {
            return await _queue.ReceiveAsync(cancellation);
        }

        public Task EnqueueAsync(Func<CancellationToken, ValueTask> workItem, CancellationToken cancellation)
        {
            ArgumentNullException.ThrowIfNull(workItem, nameof(workItem));

            _logger.LogDebug("Enqueue workitem {cnt}", Count);
            // When BoundedCapacity is reached, SendAsync's task stays pending until space frees
            // up. The given token is stored with the item, not used for the send.
            return _queue.SendAsync(new Tuple<Func<CancellationToken, ValueTask>, CancellationToken>(workItem, cancellation));
        }

        public Task StopAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _cts?.Cancel(true);
            _cts?.Dispose();
        }
    }
}
