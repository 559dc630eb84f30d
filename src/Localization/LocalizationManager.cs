using System;
using System.Collections.Generic;

namespace GameLauncher.Localization;

public interface ILocalizable
{
    void RefreshLocalization();
}

/// <summary>
/// Keeps the controls whose texts follow the language. Entries are weak, so a closed view is
/// not kept alive.
/// </summary>
public static class LocalizationManager
{
    private static readonly List<WeakReference<ILocalizable>> _items = new();

    public static void Register(ILocalizable item)
    {
        _items.Add(new WeakReference<ILocalizable>(item));
    }
}
