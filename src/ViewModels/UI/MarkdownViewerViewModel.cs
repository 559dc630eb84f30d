/*
 * Holds the markdown text a viewer binds to. It starts with a fixed document made of a heading,
 * bold section titles, bullet lists and a closing link, and it notifies bindings only when a
 * different string is assigned.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.UI;

public class MarkdownViewerViewModel : ReactiveObject
{
    private string _markdownContent = @"# GREAT UPDATE

The all-new **version 2.5** of *Adventures of Elderex* has dropped! Here’s what you can look forward to:

## **New Features**:
  - Explore the **Crystal Caverns**, filled with treasures and challenges!
  - Unlock new abilities for each character class.

## **Bug Fixes**:
  - Resolved an issue where players would get stuck in the **Elven Forest**.
  - Fixed a bug causing system crashes during raid events.

## **Balance Changes**:
  - Adjustments to the **Warrior class** damage output.
  - Buffed the **Mage class** healing spells to improve gameplay.

Join your friends today and experience the updated world of Elderex!

[Download the update now](https://example.com/download)";

    public string MarkdownContent
    {
        get => _markdownContent;
        set => this.RaiseAndSetIfChanged(ref _markdownContent, value);
    }
}
