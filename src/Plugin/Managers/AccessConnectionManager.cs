/*
 * Manages the plugin's connection to the access server. Connect starts a background task that
 * initializes the client provider and type cache, restarts the event and state stream managers,
 * then reports the server online and raises the connection-state change. When either stream
 * closes, OnDisconnected reports the server offline. Unless a disconnect was requested, the close
 * was graceful or the retry policy rejects the error, it schedules one ReconnectAsync task that
 * retries ConnectAsync through the retry policy. Disconnect sets the requested flag first, then
 * cancels and awaits any connect or reconnect task before stopping both streams, with _syncObject
 * guarding the task fields and the cancellation source.
 */
namespace Ixdalin.Access.XProtect.Plugin.Managers
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using VideoOS.Platform.AccessControl.Plugin;

    using Ixdalin.Access.XProtect.Plugin.Common;
    using Ixdalin.Access.XProtect.Plugin.Constants;
    using Ixdalin.Access.XProtect.Plugin.Extensions;
    using Ixdalin.Access.XProtect.Plugin.Services;

    using StringResources = Resources.StringResources;

    /// <summary>
    /// Derives from the platform connection manager base so the host can drive Connect and
    /// Disconnect, and exposes itself through ACConnectionManager for the IConnectionManager
    /// contract.
    /// </summary>
    public class AccessConnectionManager : ACConnectionManager, IConnectionManager
    {
        #region Private Fields

        private readonly IClientProvider _clientProvider;
        private readonly IAccessEntityTypeCache _typeCache;
        private readonly IEventManager _eventManager;
        private readonly IStatesManager _statesManager;
        private readonly IExceptionPolicy _exceptionPolicy;
        private readonly IRetryPolicy _retryPolicy;

        /// <summary>
        /// _reconnectCts and _reconnectTask are set together in ScheduleReconnect and cleared
        /// together in CancelConnect or when ReconnectAsync ends, so a non-null _reconnectCts means
        /// a reconnect is scheduled.
        /// </summary>
        private CancellationTokenSource _reconnectCts;
        /// <summary>
        /// Holds the latest Connect attempt, including its fault-logging continuation, so
        /// CancelConnect can await it.
        /// </summary>
        private Task _connectTask;
        private Task _reconnectTask;
        /// <summary>
        /// Set by Disconnect and cleared by Connect; OnDisconnected reads it to choose the offline
        /// reason and to suppress reconnects.
        /// </summary>
        private bool _disconnectRequested;

        private readonly object _syncObject = new object();

        #endregion

        #region Constructor

        public AccessConnectionManager(
            IClientProvider clientProvider,
            IAccessEntityTypeCache typeCache,
            IEventManager eventManager,
            IStatesManager statesManager,
            IExceptionPolicy exceptionPolicy,
            IRetryPolicy retryPolicy)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _typeCache = typeCache ?? throw new ArgumentNullException(nameof(typeCache));
            _eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
            _statesManager = statesManager ?? throw new ArgumentNullException(nameof(statesManager));
            _exceptionPolicy = exceptionPolicy ?? throw new ArgumentNullException(nameof(exceptionPolicy));
            _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
        }

        #endregion

        #region IConnectionManager Implementation

        public ACConnectionManager ACConnectionManager => this;

        #endregion

        #region Public Methods

        public override void Connect()
        {
            lock (_syncObject)
            {
                // Cleared before the in-progress check, so even a call that is skipped below
                // re-enables reconnects after an earlier Disconnect.
                _disconnectRequested = false;

                // A new attempt is skipped while an earlier connect is still running or while a
                // reconnect is scheduled, so Connect never starts a second attempt alongside one
                // already under way.
                if ((_connectTask != null && !_connectTask.IsCompleted) || _reconnectTask != null)
                {
                    ACUtil.Log(false, LogLocation.ConnectionManager, "A connect is already in progress");
                    return;
                }

                // The continuation only acts on a faulted connect: it logs the inner exception and
                // goes through OnDisconnected, which may schedule a reconnect. The stored task is
                // the continuation, so awaiting it does not rethrow the connect error.
                _connectTask = ConnectAsync().ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            ACUtil.Log(true, LogLocation.ConnectionManager, $"Failed to connect: {task.Exception.InnerException}");
                            OnDisconnected(task.Exception.InnerException);
                        }
                    });
            }
        }

        public override void Disconnect()
        {
            lock (_syncObject)
            {
                // Set under the lock before cancelling, so a stream close raised during teardown
                // reports the requested-disconnect reason and schedules no reconnect.
                _disconnectRequested = true;
            }

            // Cancel any in-progress connect and stop reconnect scheduling before tearing down
            CancelConnect().ConfigureAwait(false).GetAwaiter().GetResult();

            // Blocks the caller until both stream managers have stopped, and runs even if no
            // connect was ever made.
            DisconnectAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Used both by Connect and as the operation ReconnectAsync hands to the retry policy, so
        /// every attempt repeats the full initialize, stop and start sequence.
        /// </summary>
        private async Task ConnectAsync()
        {
            await InitializeAsync();

            ACUtil.Log(false, LogLocation.ConnectionManager, "Connecting to AMS...");

            // Stops both streams without logging before starting them, so a repeat attempt begins
            // from a stopped state.
            await DisconnectAsync(false);

            // Events are started before states, each with a callback for when its stream closes;
            // if either start throws, OnConnected is skipped and the exception reaches the
            // caller's handler.
            await _eventManager.StartAsync(OnEventsStreamClosed).ConfigureAwait(false);
            await _statesManager.StartAsync(OnStatesStreamClosed).ConfigureAwait(false);

            OnConnected();
        }

        private async Task InitializeAsync()
        {
            ACUtil.Log(false, LogLocation.ConnectionManager, "Initializing client provider and type cache...");

            // The client provider is initialized only once, while the type cache is initialized
            // again on every attempt.
            if (!_clientProvider.IsInitialized)
            {
                await _clientProvider.InitializeAsync().ConfigureAwait(false);
            }

            await _typeCache.InitializeAsync(CancellationToken.None).ConfigureAwait(false);

            ACUtil.Log(false, LogLocation.ConnectionManager, "Client provider and type cache initialized");
        }

        /// <summary>
        /// trace is false when called from ConnectAsync, so a connect does not log a disconnect
        /// that only prepares the restart.
        /// </summary>
        private async Task DisconnectAsync(bool trace = true)
        {
            if (trace)
            {
                ACUtil.Log(false, LogLocation.ConnectionManager, "Disconnecting from AMS...");
            }

            await _eventManager.StopAsync().ConfigureAwait(false);
            await _statesManager.StopAsync().ConfigureAwait(false);

            if (trace)
            {
                ACUtil.Log(false, LogLocation.ConnectionManager, "Disconnected from AMS");
            }
        }

        private Task OnEventsStreamClosed(Exception exception)
        {
            // A null exception means the stream closed by request and is logged as information;
            // any other value is logged as an error and passed on so OnDisconnected can decide
            // about reconnecting.
            var message = exception != null
                              ? $"Events stream was closed unexpectedly: {exception}."
                              : "Events stream was closed by request.";

            ACUtil.Log(exception != null, LogLocation.ConnectionManager, message);

            OnDisconnected(exception);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Same handling as OnEventsStreamClosed for the states stream; each closed stream triggers
        /// its own OnDisconnected call.
        /// </summary>
        private Task OnStatesStreamClosed(Exception exception)
        {
            var message = exception != null
                              ? $"States stream was closed unexpectedly: {exception}."
                              : "States stream was closed by request.";

            ACUtil.Log(exception != null, LogLocation.ConnectionManager, message);

            OnDisconnected(exception);

            return Task.CompletedTask;
        }

        private void OnConnected()
        {
            // Both managers report the server online before the base class connection-state event
            // is raised.
            _eventManager.ReportServerOnlineEvent(true, null);
            _statesManager.ReportServerOnlineState(true);

            FireACSystemConnectionStateChanged(true);

            ACUtil.Log(false, LogLocation.ConnectionManager, "AMS connected");
        }

        private void OnDisconnected(Exception exception)
        {
            // A requested disconnect takes priority over the exception when choosing the offline
            // reason, so a stream error during teardown is not reported as the cause.
            var reason = _disconnectRequested
                              ? StringResources.EventReasonPluginDisconnectRequested
                              : _exceptionPolicy.GetUserFriendlyMessage(exception);

            _eventManager.ReportServerOnlineEvent(false, reason);
            _statesManager.ReportServerOnlineState(false);

            FireACSystemConnectionStateChanged(false);

            ACUtil.Log(false, LogLocation.ConnectionManager, "AMS disconnected");

            // The checks below run in order: a requested disconnect, a graceful close with a null
            // exception, and an error the retry policy rejects each end here with no reconnect;
            // only a retryable error reaches ScheduleReconnect. If both streams close with
            // retryable errors, the second call finds _reconnectCts already set and schedules
            // nothing.
            if (_disconnectRequested)
            {
                ACUtil.Log(false, LogLocation.ConnectionManager, "No reconnect scheduled as disconnect was requested from XProtect");
                return;
            }

            if (exception == null)
            {
                ACUtil.Log(true, LogLocation.ConnectionManager, "No reconnect scheduled as AMS disconnected gracefully");
                return;
            }

            if (!_retryPolicy.ShouldRetry(exception))
            {
                var message = $"No reconnect scheduled for non-transient error: {exception}";
                ACUtil.Log(true, LogLocation.ConnectionManager, message);
                return;
            }

            ScheduleReconnect();
        }

        private void ScheduleReconnect()
        {
            lock (_syncObject)
            {
                if (_reconnectCts != null)
                {
                    ACUtil.Log(false, LogLocation.ConnectionManager, "Reconnect is already scheduled");
                    return;
                }

                _reconnectCts = new CancellationTokenSource();
                // The token is the one CancelConnect later cancels, and the task is kept so
                // CancelConnect can await it.
                _reconnectTask = ReconnectAsync(_reconnectCts.Token);
            }
        }

        private async Task CancelConnect()
        {
            Task     connectTask;
            Task     reconnectTask;
            CancellationTokenSource reconnectCts;

            // Takes and clears all three fields in one lock, so a later Connect or
            // ScheduleReconnect starts fresh while this method waits on the old tasks outside the
            // lock.
            lock (_syncObject)
            {
                connectTask   = _connectTask;
                reconnectTask = _reconnectTask;
                reconnectCts  = _reconnectCts;

                _connectTask   = null;
                _reconnectCts  = null;
                _reconnectTask = null;
            }

            // Wait for any in-progress connect to finish so we don't race with ConnectAsync
            try
            {
                if (connectTask != null)
                {
                    // Any exception from this wait is logged and swallowed so cancellation still
                    // goes on to the reconnect step.
                    await connectTask;
                }
            }
            catch (Exception exception)
            {
                ACUtil.Log(false, LogLocation.ConnectionManager, $"Connect threw: {exception}");
            }

            // Cancel and wait for any scheduled reconnect to stop
            try
            {
                reconnectCts?.Cancel();
                reconnectCts?.Dispose();
            }
            catch (Exception exception)
            {
                ACUtil.Log(false, LogLocation.ConnectionManager, $"Reconnect to AMS canceled: {exception}");
            }

            try
            {
                if (reconnectTask != null)
                {
                    // Exceptions here are logged rather than thrown, so Disconnect still goes on
                    // to stop the streams.
                    await reconnectTask.ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                var message = $"Reconnect to AMS threw during cancellation: {exception}";
                ACUtil.Log(false, LogLocation.ConnectionManager, message);
            }
        }

        private async Task ReconnectAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Waits the retry policy's first pause before the first attempt; cancelling the
                // token during the wait throws OperationCanceledException, which is caught below.
                await Task.Delay(_retryPolicy.PauseLengthProvider(1), cancellationToken);

                ACUtil.Log(false, LogLocation.ConnectionManager, "Reconnecting to AMS...");

                // Hands ConnectAsync to the retry policy, which logs each failed attempt with its
                // retry count through the callback; once the policy gives up, the final exception
                // is logged below and no further reconnect is made.
                await _retryPolicy.ExecuteAsync(
                    ConnectAsync,
                    (exception, i) =>
                        {
                            var message = $"Failed to connect (retry count: {i}): {exception}";
                            ACUtil.Log(false, LogLocation.ConnectionManager, message);
                        },
                    cancellationToken);
            }
            catch (OperationCanceledException)
            {
                ACUtil.Log(false, LogLocation.ConnectionManager, "Reconnect to AMS canceled");
            }
            catch (Exception exception)
            {
                var message = $"Failed to reconnect to AMS, no more retry will be made: {exception}";
                ACUtil.Log(false, LogLocation.ConnectionManager, message);
            }
#pragma warning disable CA2219 // exceptions should not be thrown from finally blocks
            finally
            {
                // Clears the reconnect fields however the method ends, so ScheduleReconnect can
                // schedule again and Connect is no longer blocked by _reconnectTask.
                lock (_syncObject)
                {
                    _reconnectTask = null;
                    _reconnectCts?.Dispose();
                    _reconnectCts = null;
                }
            }
#pragma warning restore CA2219
        }

        #endregion
    }
}
