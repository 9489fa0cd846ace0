using System.Collections.Concurrent;
using Junior.Core.Contracts;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Junior.Core.Logging;

/// <summary>
/// A komponens legutóbbi naplóbejegyzéseinek memóriapuffere — a <c>GET /logs/recent</c>
/// végpont forrása. Egyetlen példány, amit a logger-provider ír és a végpont olvas.
/// </summary>
public sealed class RecentLogBuffer
{
    public const int DefaultCapacity = 500;

    private readonly object _gate = new();
    private readonly Queue<LogEntryDto> _entries = new();
    /// <summary>
    /// Capacity is not checked. With zero or less, every Add leaves the queue empty.
    /// </summary>
    private int _capacity;

    public RecentLogBuffer(int capacity = DefaultCapacity) => _capacity = capacity;

    public void Add(LogEntryDto entry)
    {
        lock (_gate)
        {
            _entries.Enqueue(entry);
            // The oldest entries are dropped first, so at most capacity entries are kept.
            while (_entries.Count > _capacity)
                _entries.Dequeue();
        }
    }

    /// <summary>Legfrissebb bejegyzések (új → régi elöl), opcionális szint-alsó-korláttal.</summary>
    public List<LogEntryDto> Snapshot(LogLevel? minLevel = null, int take = DefaultCapacity)
    {
        lock (_gate)
        {
            IEnumerable<LogEntryDto> q = _entries;
            if (minLevel is { } min)
                q = q.Where(e => Enum.TryParse<LogLevel>(e.Level, out var l) && l >= min);
            // Newest entries come first. ToList runs inside the lock, because Queue is not safe to
            // enumerate while Add runs, and the caller gets its own copy.
            return q.Reverse().Take(take).ToList();
        }
    }
}

/// <summary>Beleírja a legutóbbi bejegyzéseket a <see cref="RecentLogBuffer"/>-be.</summary>
public sealed class RecentLogBufferProvider : ILoggerProvider
{
    private RecentLogBuffer _buffer;

    public RecentLogBufferProvider(RecentLogBuffer buffer) => _buffer = buffer;

    public ILogger CreateLogger(string categoryName) => new BufferLogger(_buffer, categoryName);

    public void Dispose() { }

    private sealed class BufferLogger : ILogger
    {
        private RecentLogBuffer _buffer;
        private string _category;

        public BufferLogger(RecentLogBuffer buffer, string category)
        {
            _buffer = buffer;
            _category = category;
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        /// <summary>
        /// Every level except None is accepted here. Any narrowing comes from the logging filters.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        // Kivételes napló-szöveg levágása — a mérgezett nagy kivétel ne terhelje a puffert.
        private const int MaxExceptionChars = 4000;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state,
            Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;

            var ex = exception?.ToString();
            // A truncated text is at most 4000 characters plus " …".
            if (ex is not null && ex.Length > MaxExceptionChars)
                ex = ex[..MaxExceptionChars] + " …";

            _buffer.Add(new LogEntryDto
            {
                TimestampUtc = DateTime.UtcNow,
                Level = logLevel.ToString(),
                Category = _category,
                Message = formatter(state, exception),
                Exception = ex
            });
        }
    }
}

/// <summary>
/// <b>Retention (Betöltött modulok → Naplók):</b> bekapcsolja a modul legutóbbi
/// naplóbejegyzéseinek memóriapufferét (<see cref="RecentLogBuffer"/>) és a hozzá
/// illő <c>ILoggerProvider</c>-t. Ezzel minden komponens automatikusan kínálja a
/// <c>GET /logs/recent</c> végpontot (<see cref="RecentLogsEndpoint"/>) — hívd a
/// builder indulásakor, még a <c>Build()</c> előtt.
/// </summary>
public static class RecentLogExtensions
{
    public static WebApplicationBuilder AddRecentLogs(this WebApplicationBuilder builder,
        int capacity = RecentLogBuffer.DefaultCapacity)
    {
        // One instance is shared by the DI container and the provider, so the endpoint reads
        // exactly what the loggers write.
        var buffer = new RecentLogBuffer(capacity);
        builder.Services.AddSingleton(buffer);
        builder.Logging.AddProvider(new RecentLogBufferProvider(buffer));
        return builder;
    }
}
