/*
 * Appends timestamped messages to one plugin log file, but only when debug output was turned on at
 * construction. The file path is resolved once through the nopCommerce file provider and cached
 * for the whole process. One static semaphore, shared by every instance, serializes appending,
 * clearing and reading, so two instances never touch the file at the same time. Before each append
 * the file is deleted if it has grown past the size cap, and file errors are swallowed rather than
 * passed to callers.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator.Logger;
public class ZENDATRALogger
{
    private readonly bool _showDebugInfo;
    /// <summary>
    /// Static with a capacity of one, so it acts as a single process-wide lock for every logger
    /// instance.
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new(1, 1);

    private const long MaxLogFileBytes = 10 * 1024 * 1024; // 10 MiB
    private static string? _logFile;
   

    public ZENDATRALogger(bool showDebugInfo = false)
    {
        _showDebugInfo = showDebugInfo;
    }

    /// <summary>
    /// The first call computes the path and stores it in the static field, and later calls return
    /// that stored path.
    /// </summary>
    private static string GetLogFile()
    {
        if (_logFile == null)
        {
            var fileName = PluginLog.SystemName.Replace("", "");
            if (fileName.Length == 0)
                fileName = "";

            _logFile = EngineContext.Current.Resolve<INopFileProvider>().MapPath("" + fileName + "");
        }
        return _logFile;
    }

    /// <summary>
    /// Write message to log file
    /// </summary>
    public async Task LogMessageAsync(string message)
    {
        try
        {
            // Returns before taking the lock, so a disabled logger never waits and never touches
            // the file.
            if (!_showDebugInfo)
                return;

            message = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {Environment.NewLine}{message}";

            await _semaphore.WaitAsync();
            try
            {
                var logFile = new FileInfo(GetLogFile());
                // The size is checked before the write, so the file can pass 10 MiB by one message
                // and is only deleted on the next call.
                if (logFile.Exists && logFile.Length > MaxLogFileBytes)
                    logFile.Delete();

                await using var fs = new FileStream(logFile.FullName, FileMode.Append, FileAccess.Write, FileShare.Read);
                await using var sw = new StreamWriter(fs);
                await sw.WriteLineAsync(message);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        catch { }
    }

    /// <summary>
    /// Blocks synchronously on the same semaphore that the async methods await.
    /// </summary>
    public void ClearLogFile()
    {
        _semaphore.Wait();
        try
        {
            var logFile = new FileInfo(GetLogFile());
            if (logFile.Exists)
                logFile.Delete();
        }
        catch { }
        finally
        {
            _semaphore.Release();
        }

    }

    public string GetLogFilePath() => GetLogFile();

    /// <summary>
    /// Returns the whole file, or null when the file is missing or reading it fails.
    /// </summary>
    public async Task<byte[]?> ReadAllBytesAsync()
    {
        await _semaphore.WaitAsync();
        try
        {
            var logFile = GetLogFile();
            return !File.Exists(logFile) ? null : await File.ReadAllBytesAsync(logFile);
        }
        catch { return null; }
        finally { _semaphore.Release(); }
    }
}
