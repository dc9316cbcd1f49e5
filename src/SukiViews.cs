using Avalonia.Controls;
using DreadHunger.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace DreadHunger;

/// <summary>
/// The program's view/view-model pairs: each view model is a singleton in the service collection (pages also as
/// DemoPageBase), and a view is made for a view model on request.
/// </summary>
public class SukiViews
{
    private readonly Dictionary<Type, Type> _views = new();

    public SukiViews AddView<TView, TViewModel>(ServiceCollection services)
        where TView : Control, new()
        where TViewModel : class
    {
        _views[typeof(TViewModel)] = typeof(TView);
        services.AddSingleton<TViewModel>();
        if (typeof(TViewModel).IsAssignableTo(typeof(DemoPageBase)))
            services.AddSingleton(x => (DemoPageBase)(object)x.GetRequiredService<TViewModel>());
        return this;
    }

    public bool Contains(Type viewModelType) => _views.ContainsKey(viewModelType);

    public bool TryCreateView(object viewModel, out Control? view)
    {
        view = null;
        if (!_views.TryGetValue(viewModel.GetType(), out var type)) return false;
        view = (Control)Activator.CreateInstance(type)!;
        view.DataContext = viewModel;
        return true;
    }

    public Control? CreateView<TViewModel>(IServiceProvider provider) where TViewModel : class
    {
        TryCreateView(provider.GetRequiredService<TViewModel>(), out var view);
        return view;
    }
}
