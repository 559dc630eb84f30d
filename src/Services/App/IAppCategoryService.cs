/*
 * Contract for selecting a category, updating its label and search filtering.
 */
namespace GameLauncher.Services.App;

public interface IAppCategoryService
{
    void SelectCategory(Category category);
    void UpdateLabelCategory();
    Category SelectedCategory { get; }
    void SearchFieldTextChanged(string searchText = "");
}
