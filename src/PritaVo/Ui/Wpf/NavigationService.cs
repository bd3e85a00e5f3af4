/*
 * Runs panel navigation inside the main window and opens secondary windows. View models come from
 * the service provider. Each is paired by name with a view type, so SettingsViewModel pairs with
 * SettingsView or SettingsWindow. Navigate swaps the main window's panel, raises NavigatedToPanel,
 * deactivates the old view model and activates the new one. A back stack keeps earlier items only
 * when their view model asks for it. Opened windows are tracked by view model until they close, so
 * CloseWindow can find them.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Reflection;
using System.Windows;
using PritaVo.Services;

namespace PritaVo.Ui.Wpf;

[Service(ServiceLifetime.Singleton)]
public class NavigationService : INavigationService
{
	private readonly Stack<NavigationItem> _backStack = new();
	/// <summary>
	/// Keyed by view model instance. Entries are added in CreateWindowForViewModel and removed in
	/// OnWindowClosed.
	/// </summary>
	private readonly Dictionary<object, Window> _windowsByViewModel = new();
	private NavigationItem? _currentItem;
	public bool CanGoBack => _backStack.Count > 0;

	public event EventHandler<PanelNavigationEventArgs>? NavigatedToPanel;

    public void GoForward<TPanelViewModel>()
	where TPanelViewModel : PanelViewModel
	{
		NavigationItem navigationItem = CreateNavigationItem<TPanelViewModel>();

		Navigate(navigationItem, NavigationDirection.Forward);
	}

	public void GoForward<TPanelViewModel, TParameter>(TParameter parameter)
		where TPanelViewModel : PanelViewModel, IParameterReceiver<TParameter>
	{
		NavigationItem navigationItem = CreateNavigationItem<TPanelViewModel>();
		((IParameterReceiver<TParameter>) navigationItem.ViewModel).Parameter = parameter;

		Navigate(navigationItem, NavigationDirection.Forward);
	}

	public void GoBack()
	{
		// Pop throws InvalidOperationException on an empty stack, so callers check CanGoBack
		// first.
		NavigationItem navigationItem = _backStack.Pop();

		Navigate(navigationItem, NavigationDirection.Back);
	}

	public void OpenWindow<TViewModel>()
    {
        var viewModel = ServiceHost.Services.GetRequiredService<TViewModel>()!;

		Window window = CreateWindowForViewModel(viewModel);
		window.Show();
    }

    public void OpenWindow<TViewModel, TParameter>(TParameter parameter)
		where TViewModel : class, IParameterReceiver<TParameter>
    {
        var viewModel = ServiceHost.Services.GetRequiredService<TViewModel>()!;
        viewModel.Parameter = parameter;

		Window window = CreateWindowForViewModel(viewModel!);
		window.Show();
    }

    public void OpenModal<TViewModel>()
    {
		var viewModel = ServiceHost.Services.GetRequiredService<TViewModel>()!;
		Window window = CreateWindowForViewModel(viewModel);
		window.Owner = App.Current.MainWindow;
		// Owned by the main window and blocks until the dialog closes.
		window.ShowDialog();
	}

    public void OpenModal<TViewModel, TParameter>(TParameter parameter)
		where TViewModel : class, IParameterReceiver<TParameter>
    {
        var viewModel = ServiceHost.Services.GetRequiredService<TViewModel>()!;
        viewModel.Parameter = parameter;
		Window window = CreateWindowForViewModel(viewModel);
		window.Owner = App.Current.MainWindow;
		window.ShowDialog();
    }

    public void CloseWindow(object viewModel)
    {
		if (_windowsByViewModel.TryGetValue(viewModel, out var window))
        {
			window.Close();
		}
	}

    public void ExitApplication()
    {
		// The current panel's view model is deactivated as if going back before the main window
		// closes.
		_currentItem?.ViewModel.Deactivate(NavigationDirection.Back);
		App.Current.MainWindow.Close();
	}

	private static NavigationItem CreateNavigationItem<TPanelViewModel>()
		where TPanelViewModel : PanelViewModel
	{
		TPanelViewModel viewModel = ServiceHost.Services.GetRequiredService<TPanelViewModel>();
		Panel panel = CreatePanelForViewModel(viewModel);

		NavigationItem navigationItem = new()
		{
			ViewModel = viewModel,
			Panel = panel
		};
		return navigationItem;
	}

	private void Navigate(NavigationItem navigationItem, NavigationDirection direction)
	{
		// Only forward moves push. Going back drops the current item, so there is no forward
		// history.
		if (direction == NavigationDirection.Forward)
		{
			if (_currentItem?.ViewModel.AddToBackStack ?? false)
			{
				_backStack.Push(_currentItem);
			}
		}

		// The old view model is deactivated before the panel swap. The new one is activated only
		// after the event is raised and _currentItem is updated.
		_currentItem?.ViewModel.Deactivate(direction);

		App.Current.MainWindow.SetCurrentPanel(navigationItem.Panel);
		NavigatedToPanel?.Invoke(this, new()
		{
			ViewModel = navigationItem.ViewModel
		});

		_currentItem = navigationItem;
		_currentItem.ViewModel.Activate(direction);
	}

	private static Panel CreatePanelForViewModel(PanelViewModel viewModel)
	{
		return (Panel)CreateViewForViewModel(viewModel, "View");
    }

    private Window CreateWindowForViewModel(object viewModel)
    {
		var window = (Window)CreateViewForViewModel(viewModel, "Window");
		window.SetUpLanguageAndFlowDirection();
		window.Closed += OnWindowClosed;
		// Assigning through the indexer replaces any earlier window for the same view model
		// instance, so CloseWindow then reaches only the latest one.
		_windowsByViewModel[viewModel] = window;
		return window;
	}

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        var window = (Window) sender!;
        window.Closed -= OnWindowClosed;
		// Removal works only if the window's DataContext is the same instance that served as the
		// key in CreateWindowForViewModel.
		_windowsByViewModel.Remove(window.DataContext);
	}

    private static UIElement CreateViewForViewModel(object viewModel, string typeSuffix)
    {
        // Replace swaps every occurrence of "ViewModel" in the type name. With suffix "Window",
        // SettingsViewModel becomes SettingsWindow, looked up in MainWindow's namespace in this
        // assembly.
        string type = viewModel.GetType().Name.Replace("ViewModel", typeSuffix);
		string @namespace = typeof(MainWindow).Namespace!;

		Assembly assembly = Assembly.GetExecutingAssembly();
		Type? viewType = assembly.GetType($"{@namespace}.{type}");

		if (viewType == null)
		{
			throw new Exception($"Unable to find view named {type} in namespace {@namespace}");
		}

		// The view type needs a public constructor that takes the view model as its only argument,
		// as the views here do.
		return (UIElement)Activator.CreateInstance(viewType, viewModel)!;
	}

    private class NavigationItem
	{
		public required PanelViewModel ViewModel { get; init; }

		public required Panel Panel { get; init; }
	}
}
