/*
 * Writes log messages to the LogEvents table as InterventionLogEvent rows tied to the current
 * Intervention. Nothing is written until Intervention is set and the product config enables
 * terminal logging. Each message is saved at once. The logger creates its own DbContext from the
 * factory and disposes it in Dispose.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using IXRORA.Storage.Models;

namespace IXRORA.Storage.Logging
{
    public class DbLogger : ILogger, IDisposable
    {
        private readonly AppDbContext _context;
        private readonly IProductConfigService _productConfigService;

        public Intervention? Intervention { get; set; }

        public DbLogger(IProductConfigService productConfigService, IDbContextFactory<AppDbContext> dbFactory) {
          _productConfigService = productConfigService;
          _context = dbFactory.CreateDbContext();
        }

        /// <summary>
        /// No scope support; scope state is not stored with the messages.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) {
          return null;
        }

        public void Dispose() {
          if (_context != null) {
            _context.Dispose();
          }
        }

        public bool IsEnabled(LogLevel logLevel) {
          return logLevel != LogLevel.None && _productConfigService.IsTerminalLoggingEnabled && Intervention != null;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) {
            // Log checks IsEnabled itself, so callers that skip the check still write nothing
            // while logging is off or no intervention is set.
            if (IsEnabled(logLevel)) {
              // A null formatter result becomes an empty string, because TerminalOutput is a
              // required column.
              InterventionLogEvent logEvent = new InterventionLogEvent {
                InterventionId = Intervention!.Id,
                TerminalOutput = formatter(state, exception) ?? "",
              };

              _context.LogEvents.Add(logEvent);
              // Saving per message writes each line immediately, at the cost of one database write
              // per call.
              _context.SaveChanges();
            }
        }
    }
}
