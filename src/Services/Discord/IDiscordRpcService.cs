using DiscordRPC;
using GameLauncher.Models.Discord;
using System;
using System.Threading.Tasks;

namespace GameLauncher.Services.Discord;

/// <summary>
/// Interface for Discord Rich Presence functionality
/// </summary>
public interface IDiscordRpcService : IDisposable
{
    /// <summary>
    /// Gets whether the service is initialized
    /// </summary>
    bool IsInitialized { get; }

    /// <summary>
    /// Gets whether Discord RPC is enabled
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// Gets the current configuration
    /// </summary>
    DiscordRpcConfig Config { get; }

    /// <summary>
    /// Gets the Discord client instance
    /// </summary>
    DiscordRpcClient Client { get; }

    /// <summary>
    /// Initializes the Discord RPC service with the given configuration
    /// </summary>
    Task<bool> InitializeAsync(DiscordRpcConfig config);

    /// <summary>
    /// Updates the configuration
    /// </summary>
    void UpdateConfig(DiscordRpcConfig config);

    /// <summary>
    /// Enables Discord RPC
    /// </summary>
    void Enable();

    /// <summary>
    /// Disables Discord RPC
    /// </summary>
    void Disable();

    /// <summary>
    /// Clears the current presence
    /// </summary>
    void ClearPresence();

    /// <summary>
    /// Checks rate limiting
    /// </summary>
    bool CanUpdatePresence();
}
