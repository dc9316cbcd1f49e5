namespace DreadHunger.Services;

/// <summary>
/// Asks the main window to show the page whose view model has the given type.
/// </summary>
public class PageNavigationService
{
    public Action<Type>? NavigationRequested { get; set; }

    public void RequestNavigation<T>() => RequestNavigation(typeof(T));

    public void RequestNavigation(Type pageType) => NavigationRequested?.Invoke(pageType);
}
