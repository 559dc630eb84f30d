using System;
using System.IO;
using System.Text;

namespace GameLauncher.Services.Session;

/// <summary>
/// Manages persistent guest ID generation and storage.
/// Guest IDs persist across launcher restarts and app version changes.
/// </summary>
public class GuestIdManager : IDisposable
{
    /// <summary>
    /// Created lazily on first access to Instance. ResetSingleton disposes it and clears it, so the
    /// next access builds a new manager.
    /// </summary>
    private static GuestIdManager? _instance;
    private static readonly object _singletonLock = new object();

    private readonly object _fileLock = new object();
    private readonly string _guestIdFilePath;
    private string? _cachedGuestId;
    /// <summary>
    /// Shared by every instance, whatever its file path. Once set, GetGuestId on any instance
    /// returns it before reading that instance's own file.
    /// </summary>
    private static string? _sharedGuestId;
    private bool _disposed;

    /// <summary>
    /// Retry waits grow linearly: 100 ms after attempt 1, 200 ms after attempt 2. The third attempt
    /// is final and has no wait, so a call waits at most 300 ms in total.
    /// </summary>
    private const int MAX_RETRY_ATTEMPTS = 3;
    private const int RETRY_DELAY_MS = 100;

    /// <summary>
    /// Gets the singleton instance of GuestIdManager.
    /// </summary>
    public static GuestIdManager Instance
    {
        get
        {
            // Double-checked locking, so the common path, after the instance exists, takes no
            // lock.
            if (_instance == null)
            {
                lock (_singletonLock)
                {
                    if (_instance == null)
                    {
                        _instance = new GuestIdManager();
                    }
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Gets the persistent guest ID. Generates a new one if it doesn't exist.
    /// </summary>
    public string GuestId => GetGuestId();

    /// <summary>
    /// Initializes a guest ID manager with an optional custom file path.
    /// </summary>
    /// <param name="filePath">Optional custom path to store guest ID. If null, uses default location.</param>
    public GuestIdManager(string? filePath = null)
    {
        // A null path falls back to ".guestid" in the launcher data directory.
        _guestIdFilePath = filePath ?? GetDefaultFilePath();

        // Ensure the directory exists
        string? directory = Path.GetDirectoryName(_guestIdFilePath);
        // The directory is empty when the path is a bare file name. A creation failure here is not
        // fatal, because SaveGuestId creates the directory again before every write.
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            try
            {
                Directory.CreateDirectory(directory);
                Log($"Created directory: {directory}");
            }
            catch (Exception ex)
            {
                LogError($"Failed to create directory {directory}: {ex.Message}");
                // Continue anyway - we'll handle saving errors later
            }
        }
    }

    /// <summary>
    /// Gets the guest ID, loading from file or generating a new one if needed.
    /// Thread-safe implementation with retry logic for file operations.
    /// </summary>
    /// <returns>The guest ID.</returns>
    public string GetGuestId()
    {
        // After Dispose every public operation throws, even when an ID is already cached.
        if (_disposed)
            throw new ObjectDisposedException(nameof(GuestIdManager));

        // Check static cache first
        if (!string.IsNullOrEmpty(_sharedGuestId))
        {
            // The shared value wins over this instance's cache, so all instances report the same
            // ID.
            _cachedGuestId = _sharedGuestId;
            return _sharedGuestId;
        }

        // Check instance cache without lock (double-checked locking pattern)
        if (!string.IsNullOrEmpty(_cachedGuestId))
        {
            // Update static cache
            _sharedGuestId = _cachedGuestId;
            return _cachedGuestId;
        }

        // Thread-safe file access
        lock (_fileLock)
        {
            // Double-check after acquiring lock
            if (!string.IsNullOrEmpty(_cachedGuestId))
                return _cachedGuestId;

            if (!string.IsNullOrEmpty(_sharedGuestId))
            {
                _cachedGuestId = _sharedGuestId;
                return _cachedGuestId;
            }

            try
            {
                // Try to load from file with retry logic
                string? existingId = TryLoadGuestIdFromFile();

                // Any load failure (missing, empty, undecodable or badly formatted file) leads to
                // a new ID, which then overwrites the file.
                if (!string.IsNullOrEmpty(existingId))
                {
                    _cachedGuestId = existingId;
                    _sharedGuestId = existingId;
                    Log($"Loaded existing GuestId from file: {existingId}");
                    return _cachedGuestId;
                }

                // Generate new GUID-based ID
                _cachedGuestId = GenerateNewGuestId();
                _sharedGuestId = _cachedGuestId;
                Log($"Generated new GuestId: {_cachedGuestId}");

                // Save with retry logic
                if (!TrySaveGuestIdWithRetry(_cachedGuestId))
                {
                    // The ID is still returned. If the file was never written, the next process
                    // start finds no file and generates a different ID.
                    LogError($"CRITICAL: Failed to save new GuestId to file after {MAX_RETRY_ATTEMPTS} attempts!");
                    // Continue anyway - the ID is still valid in memory
                }

                return _cachedGuestId;
            }
            catch (Exception ex)
            {
                // Even after an exception a non-empty ID is returned, so callers never receive
                // null or empty.
                LogError($"Exception in GetGuestId: {ex.Message}");
                // Last resort: generate a temporary ID in memory only
                _cachedGuestId = GenerateNewGuestId();
                _sharedGuestId = _cachedGuestId;
                Log($"Generated fallback GuestId after exception: {_cachedGuestId}");

                // Try one more time to save
                TrySaveGuestIdWithRetry(_cachedGuestId);

                return _cachedGuestId;
            }
        }
    }

    /// <summary>
    /// Attempts to load guest ID from file with retry logic.
    /// </summary>
    private string? TryLoadGuestIdFromFile()
    {
        // Only IOException is retried. On the final attempt the filter no longer matches, so that
        // IOException falls to the general catch and yields null.
        for (int attempt = 1; attempt <= MAX_RETRY_ATTEMPTS; attempt++)
        {
            try
            {
                // A missing file is an expected first-run case and returns at once without
                // retrying.
                if (!File.Exists(_guestIdFilePath))
                {
                    Log($"GuestId file does not exist: {_guestIdFilePath}");
                    return null;
                }

                string encodedId = File.ReadAllText(_guestIdFilePath, Encoding.UTF8);

                if (string.IsNullOrWhiteSpace(encodedId))
                {
                    Log("GuestId file is empty, will generate new ID");
                    return null;
                }

                // DecodeGuestId returns an empty string rather than throwing on bad Base64. The
                // whitespace check below catches that.
                string? decoded = DecodeGuestId(encodedId);

                if (string.IsNullOrWhiteSpace(decoded))
                {
                    LogError("Failed to decode GuestId from file");
                    return null;
                }

                // Validate format
                if (!IsValidGuestIdFormat(decoded))
                {
                    LogError($"Invalid GuestId format in file: '{decoded}' (length: {decoded.Length})");
                    return null;
                }

                return decoded;
            }
            catch (IOException ioEx) when (attempt < MAX_RETRY_ATTEMPTS)
            {
                LogError($"IO error reading GuestId file (attempt {attempt}/{MAX_RETRY_ATTEMPTS}): {ioEx.Message}");
                System.Threading.Thread.Sleep(RETRY_DELAY_MS * attempt);
                continue;
            }
            catch (Exception ex)
            {
                LogError($"Error reading GuestId file: {ex.Message}");
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Attempts to save guest ID with retry logic.
    /// </summary>
    private bool TrySaveGuestIdWithRetry(string guestId)
    {
        // Unlike loading, every exception type is retried here with the same growing delay. A
        // failure on the last attempt of any kind returns false.
        for (int attempt = 1; attempt <= MAX_RETRY_ATTEMPTS; attempt++)
        {
            try
            {
                SaveGuestId(guestId);
                Log($"Successfully saved GuestId to file (attempt {attempt})");
                return true;
            }
            catch (IOException ioEx) when (attempt < MAX_RETRY_ATTEMPTS)
            {
                LogError($"IO error saving GuestId (attempt {attempt}/{MAX_RETRY_ATTEMPTS}): {ioEx.Message}");
                System.Threading.Thread.Sleep(RETRY_DELAY_MS * attempt);
                continue;
            }
            catch (Exception ex)
            {
                LogError($"Failed to save GuestId: {ex.Message}");
                if (attempt >= MAX_RETRY_ATTEMPTS)
                    return false;
                System.Threading.Thread.Sleep(RETRY_DELAY_MS * attempt);
                continue;
            }
        }

        return false;
    }

    /// <summary>
    /// Resets the guest ID by deleting the stored ID and generating a new one.
    /// </summary>
    public void ResetGuestId()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(GuestIdManager));

        lock (_fileLock)
        {
            // The in-memory ID changes before the save. If the save fails, callers still see the
            // new ID even though an IOException is thrown and the file keeps the old one.
            _cachedGuestId = GenerateNewGuestId();
            _sharedGuestId = _cachedGuestId;
            Log($"Resetting GuestId to: {_cachedGuestId}");

            if (!TrySaveGuestIdWithRetry(_cachedGuestId))
            {
                LogError("Failed to save reset GuestId!");
                throw new IOException("Failed to save guest ID after reset");
            }
        }
    }

    /// <summary>
    /// Deletes the stored guest ID file.
    /// </summary>
    public void DeleteGuestId()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(GuestIdManager));

        lock (_fileLock)
        {
            // Caches are cleared before the delete, so a failed delete still leaves memory
            // cleared. The next GetGuestId then rereads the file it could not remove.
            _cachedGuestId = null;
            _sharedGuestId = null;

            if (File.Exists(_guestIdFilePath))
            {
                try
                {
                    File.Delete(_guestIdFilePath);
                    Log($"Deleted GuestId file: {_guestIdFilePath}");
                }
                catch (Exception ex)
                {
                    LogError($"Failed to delete GuestId file: {ex.Message}");
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Generates a new GUID-based guest ID (32 hex chars, no dashes).
    /// </summary>
    /// <returns>A new guest ID.</returns>
    private static string GenerateNewGuestId()
    {
        // Use GUID format without dashes (Guid.NewGuid().ToString("N")) which is 32 hex chars
        return Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Encodes a guest ID using Base64 encoding.
    /// </summary>
    /// <param name="guestId">The guest ID to encode.</param>
    /// <returns>Base64 encoded guest ID.</returns>
    private static string EncodeGuestId(string guestId)
    {
        // 32 ASCII characters become 32 bytes, which encode to 44 Base64 characters, including one
        // '=' of padding.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(guestId));
    }

    /// <summary>
    /// Decodes a Base64 encoded guest ID.
    /// </summary>
    /// <param name="encodedGuestId">The encoded guest ID.</param>
    /// <returns>The decoded guest ID, or empty string if decoding fails.</returns>
    private static string DecodeGuestId(string encodedGuestId)
    {
        try
        {
            // Trim whitespace before decoding
            encodedGuestId = encodedGuestId.Trim();

            byte[] bytes = Convert.FromBase64String(encodedGuestId);
            return Encoding.UTF8.GetString(bytes);
        }
        catch (FormatException fex)
        {
            LogError($"Failed to decode Base64 GuestId: {fex.Message}");
            return string.Empty;
        }
        catch (Exception ex)
        {
            LogError($"Unexpected error decoding GuestId: {ex.Message}");
            return string.Empty;
        }
    }

    /// <summary>
    /// Checks if the guest ID has a valid format.
    /// Accepts GUID format (32 hex chars) and other GUID formats such as the dashed form.
    /// </summary>
    /// <param name="value">The guest ID to validate.</param>
    /// <returns>True if valid.</returns>
    private static bool IsValidGuestIdFormat(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return false;

        // Try GUID format (32 hex chars without dashes)
        if (value.Length == 32)
        {
            foreach (char c in value)
            {
                if (!char.IsAsciiHexDigit(c))
                    return false;
            }
            return true;
        }

        // Also accept GUIDs with dashes (36 chars) for backwards compatibility
        if (Guid.TryParse(value, out _))
            return true;

        return false;
    }

    /// <summary>
    /// Saves the guest ID to disk with Base64 encoding.
    /// </summary>
    /// <param name="guestId">The guest ID to save.</param>
    private void SaveGuestId(string guestId)
    {
        string? directory = Path.GetDirectoryName(_guestIdFilePath);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // Encode the guest ID with Base64 before storing
        string encodedGuestId = EncodeGuestId(guestId);
        // The content is Base64 text, read back by TryLoadGuestIdFromFile with the same UTF-8
        // encoding.
        File.WriteAllText(_guestIdFilePath, encodedGuestId, Encoding.UTF8);
    }

    /// <summary>
    /// Gets the default file path for storing guest ID.
    /// </summary>
    /// <returns>Default file path.</returns>
    private static string GetDefaultFilePath()
    {
        string appData = Models.Utility.GetDataDirectory();
        return Path.Combine(appData, ".guestid");
    }

    /// <summary>
    /// Logs a message to console and file.
    /// </summary>
    /// <param name="message">Message to log.</param>
    private static void Log(string message)
    {
        Console.WriteLine($"[GuestIdManager] {message}");
        // File logging failures are swallowed, so logging can never throw out of GetGuestId or the
        // retry loops.
        try
        {
            GameLauncher.App.LogErrorToFile($"[GuestIdManager] {message}");
        }
        catch { }
    }

    /// <summary>
    /// Logs an error message to console and file.
    /// </summary>
    /// <param name="message">Error message to log.</param>
    private static void LogError(string message)
    {
        Console.WriteLine($"[GuestIdManager] ERROR: {message}");
        try
        {
            GameLauncher.App.LogErrorToFile($"[GuestIdManager] ERROR: {message}");
        }
        catch { }
    }

    /// <summary>
    /// Disposes and clears the singleton instance and the shared guest ID.
    /// </summary>
    internal static void ResetSingleton()
    {
        lock (_singletonLock)
        {
            _instance?.Dispose();
            _instance = null;
            // Clearing the shared ID means the next manager reads the file again instead of
            // reusing the old value.
            _sharedGuestId = null;
        }
    }

    /// <summary>
    /// Disposes the guest ID manager.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        // Dispose only sets the flag. There are no resources to release.
        _disposed = true;
    }
}
