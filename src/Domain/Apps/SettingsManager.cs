using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GameLauncher.Domain.Apps;

/// <summary>
/// The launcher's user settings, kept as JSON at &lt;data&gt;/settings.json.
/// </summary>
public class AppSettingsData
{
    /// <summary>
    /// Environment id last chosen for each app id.
    /// </summary>
    public Dictionary<long, long> LastSelectedEnvironmentPerApp { get; } = new();
}

public static class SettingsManager
{
    private static AppSettingsData _settings;

    private static string SettingsFilePath => Path.Combine(Models.Utility.GetDataDirectory(), "settings.json");

    /// <summary>
    /// Read from disk on first use; a missing or unreadable file gives default settings.
    /// </summary>
    public static AppSettingsData Settings => _settings ??= Load();

    public static void SaveSettings()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath)!);
            File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(Settings, Formatting.Indented));
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"SettingsManager: Could not save settings - {ex.Message}");
        }
    }

    private static AppSettingsData Load()
    {
        try
        {
            if (File.Exists(SettingsFilePath))
            {
                return JsonConvert.DeserializeObject<AppSettingsData>(File.ReadAllText(SettingsFilePath)) ?? new AppSettingsData();
            }
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"SettingsManager: Could not read settings - {ex.Message}");
        }
        return new AppSettingsData();
    }
}
