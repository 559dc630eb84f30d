/*
 * Loads the launcher's settings into static fields, once, in the static constructor that runs
 * before first use of any field. If the file is missing, every field keeps its default: null
 * strings, zero ids and false.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace GameLauncher.Models.Patcher;

/// <summary>
/// The launcher's build settings, read once from LauncherConfig.json beside the program.
/// BACKEND_URL and USERS_HOST_URL end with '/'.
/// </summary>
public static class LauncherConfig
{
    public static string BACKEND_URL;
    public static string USERS_HOST_URL;
    public static long LAUNCHER_ID;
    public static string CLIENT_ID;
    public static long LAUNCHER_BUILD_ID;
    public static bool VerifyFilesAtAppStart;

    static LauncherConfig()
    {
        string path = Path.Combine(AppContext.BaseDirectory, "LauncherConfig.json");
        if (!File.Exists(path))
        {
            return;
        }

        var config = JObject.Parse(File.ReadAllText(path));
        BACKEND_URL = (string)config[nameof(BACKEND_URL)];
        USERS_HOST_URL = (string)config[nameof(USERS_HOST_URL)];
        // A missing key casts to null and falls back to 0; the same holds for LAUNCHER_BUILD_ID,
        // and VerifyFilesAtAppStart falls back to false.
        LAUNCHER_ID = (long?)config[nameof(LAUNCHER_ID)] ?? 0;
        CLIENT_ID = (string)config[nameof(CLIENT_ID)];
        LAUNCHER_BUILD_ID = (long?)config[nameof(LAUNCHER_BUILD_ID)] ?? 0;
        VerifyFilesAtAppStart = (bool?)config[nameof(VerifyFilesAtAppStart)] ?? false;
    }
}
