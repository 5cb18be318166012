// Stand-in for the enterprise server's notifications client: it polls the stand-in server's
// notification feed (stubs/Server) instead of holding a push connection.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using AI.Enterprise.API.Client.Authorization;
using AI.Enterprise.Contracts;
using Newtonsoft.Json;

namespace AI.Enterprise.Notifications.Client
{
    public class ConnectionParams
    {
        /// <param name="uri">Server address.</param>
        /// <param name="timeout">How long the server may stay unreachable before the timeout handler is called.</param>
        /// <param name="maxReconnectAttempts">Timeouts after which the client stops trying.</param>
        /// <param name="skipCertificateValidation">Accept any server certificate.</param>
        /// <param name="autoReconnect">Keep trying after a timeout.</param>
        public ConnectionParams(string uri, TimeSpan timeout, int maxReconnectAttempts, bool skipCertificateValidation, bool autoReconnect)
        {
            Uri = uri;
            Timeout = timeout;
            MaxReconnectAttempts = maxReconnectAttempts;
            SkipCertificateValidation = skipCertificateValidation;
            AutoReconnect = autoReconnect;
        }

        public string Uri { get; }
        public TimeSpan Timeout { get; }
        public int MaxReconnectAttempts { get; }
        public bool SkipCertificateValidation { get; }
        public bool AutoReconnect { get; }
    }

    /// <summary>
    /// Delivers the server's notifications to the handlers subscribed for their event name and
    /// id. ConnectionState is Connecting once built and Open once the server answered.
    /// </summary>
    public class NotificationsClient
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(250);

        private readonly Logger.Common.ILogger _logger;
        private readonly ITokenProvider _tokenProvider;
        private readonly string _clientId;
        private readonly Func<Exception, Task> _timeoutHandler;
        private readonly ConnectionParams _connectionParams;
        private readonly HttpClient _http;
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public NotificationsClient(Logger.Common.ILogger logger, ITokenProvider tokenProvider, string clientId, Func<Exception, Task> timeoutHandler, ConnectionParams connectionParams)
        {
            _logger = logger;
            _tokenProvider = tokenProvider;
            _clientId = clientId;
            _timeoutHandler = timeoutHandler;
            _connectionParams = connectionParams;
            var handler = new HttpClientHandler();
            if (connectionParams.SkipCertificateValidation)
            {
                handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
            }
            _http = new HttpClient(handler) { Timeout = connectionParams.Timeout };

            ConnectionState = ConnectionState.Connecting;
            _ = Task.Run(PollAsync);
        }

        public ConnectionState ConnectionState { get; private set; }

        public Task SubscribeOnMessageAsync<T>(string eventName, Action<T> handler, HashSet<Guid> ids) =>
            Subscribe(eventName, ids, payload =>
            {
                handler(JsonConvert.DeserializeObject<T>(payload));
                return Task.CompletedTask;
            });

        public Task SubscribeOnMessageAsync<T>(string eventName, Func<T, Task> handler, HashSet<Guid> ids) =>
            Subscribe(eventName, ids, payload => handler(JsonConvert.DeserializeObject<T>(payload)));

        /// <summary>
        /// Drops the event's subscriptions for any of the ids.
        /// </summary>
        public Task UnsubscribeOnMessageAsync(string eventName, HashSet<Guid> ids)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(x => x.EventName == eventName && x.Ids.Overlaps(ids));
            }
            return Task.CompletedTask;
        }

        private Task Subscribe(string eventName, HashSet<Guid> ids, Func<string, Task> handler)
        {
            lock (_subscriptions)
            {
                _subscriptions.Add(new Subscription(eventName, new HashSet<Guid>(ids), handler));
            }
            return Task.CompletedTask;
        }

        private async Task PollAsync()
        {
            long after = 0;
            var failingSince = DateTime.UtcNow;
            var timeouts = 0;
            while (true)
            {
                List<NotificationEnvelope> notifications = null;
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, $"{_connectionParams.Uri.TrimEnd('/')}/api/notifications?after={after}");
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _tokenProvider.AccessToken);
                    request.Headers.Add("X-Client-Id", _clientId);
                    var response = await _http.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    notifications = JsonConvert.DeserializeObject<List<NotificationEnvelope>>(await response.Content.ReadAsStringAsync());
                    ConnectionState = ConnectionState.Open;
                    failingSince = DateTime.UtcNow;
                }
                catch (Exception ex)
                {
                    if (ConnectionState == ConnectionState.Open)
                    {
                        ConnectionState = ConnectionState.Connecting;
                        failingSince = DateTime.UtcNow;
                    }
                    if (DateTime.UtcNow - failingSince >= _connectionParams.Timeout)
                    {
                        ConnectionState = ConnectionState.Broken;
                        await InvokeSafeAsync(() => _timeoutHandler(ex));
                        if (!_connectionParams.AutoReconnect || ++timeouts >= _connectionParams.MaxReconnectAttempts)
                        {
                            ConnectionState = ConnectionState.Closed;
                            return;
                        }
                        failingSince = DateTime.UtcNow;
                    }
                }

                foreach (var notification in notifications ?? Enumerable.Empty<NotificationEnvelope>())
                {
                    after = Math.Max(after, notification.Sequence);
                    Subscription[] matching;
                    lock (_subscriptions)
                    {
                        matching = _subscriptions.Where(x => x.EventName == notification.EventName && x.Ids.Contains(notification.Id)).ToArray();
                    }
                    foreach (var subscription in matching)
                    {
                        await InvokeSafeAsync(() => subscription.Handler(notification.Payload));
                    }
                }

                await Task.Delay(PollInterval);
            }
        }

        /// <summary>
        /// A failing handler is logged and the feed goes on.
        /// </summary>
        private async Task InvokeSafeAsync(Func<Task> handler)
        {
            try
            {
                await handler();
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "Notification handler failed");
            }
        }

        private sealed class Subscription
        {
            public Subscription(string eventName, HashSet<Guid> ids, Func<string, Task> handler)
            {
                EventName = eventName;
                Ids = ids;
                Handler = handler;
            }

            public string EventName { get; }
            public HashSet<Guid> Ids { get; }
            public Func<string, Task> Handler { get; }
        }
    }
}
