/*
 * Runs an action, logs the message at debug with an OK suffix on success or at error with the
 * exception's message on failure and rethrows it; a null log only skips the logging.
 */
using System;
using Syvidor.Daltavia.Stubble;

namespace Syvidor.Daltavia.Stubble
{
    internal static class ILogExtensions
    {
        public static void DebugWithResult(this ILog log, Action action, string message)
        {
            try
            {
                action();
                if (log != null)
                    log.Debug(message + " [OK]");
            }
            catch (Exception e)
            {
                if (log != null)
                    log.Error(message + " [FAILED]\nFailure reason: " + e.Message);
                throw;
            }
        }
    }
}
