/*
 * A ReactiveObject with no members of its own.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.UI;

public class RefreshButtonViewModel : ReactiveObject
{
}
