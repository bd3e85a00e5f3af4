/*
 * Builds the application's dependency injection container through the generic host. Services are
 * found by reflection: view models by name suffix in the UI assembly, and ServiceAttribute-marked
 * types across four assemblies, each with the lifetime its attribute names. The analytics client
 * is created eagerly and shared between a static field and the container. The default logging
 * providers are replaced by a single legacy provider.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using SMUtilities;
using PritaVo.Analytics;
using PritaVo.Core;
using PritaVo.Services;

namespace PritaVo.Ui.Wpf;

public class ServiceHost
{
	/// <summary>
	/// Null until Initialize runs.
	/// </summary>
	public static IServiceProvider Services { get; private set; }

	public static void Initialize()
	{
		Services = Host.CreateDefaultBuilder()
			.ConfigureServices(ConfigureServices)
			.ConfigureLogging(ConfigureLogging)
			.Build()
			.Services;
	}

	private static void ConfigureServices(HostBuilderContext context, IServiceCollection services)
	{
		RegisterViewModels(services);
		RegisterServices(services);
		ConfigureAnalytics(services);
	}

	private static void RegisterViewModels(IServiceCollection services)
	{
		// Scans the PritaVo.Ui assembly, not this one. Every public, non-abstract type
		// whose name ends in "ViewModel" becomes a singleton.
		foreach (var type in Assembly.GetAssembly(typeof(PritaVo.Ui.ServiceHost))!.ExportedTypes)
		{
			if (type.Name.EndsWith("ViewModel") && !type.IsAbstract)
			{
				// Registered under the concrete type, which is how NavigationService resolves
				// panel view models.
				services.AddSingleton(type);
			}
		}
	}

	private static void RegisterServices(IServiceCollection services)
	{
		Assembly[] assemblies =
		[
			Assembly.GetExecutingAssembly(),
			Assembly.GetAssembly(typeof(PritaVo.Ui.ServiceHost))!,
			Assembly.GetAssembly(typeof(PritaVo.Core.ServiceHost))!,
			Assembly.GetAssembly(typeof(PritaVo.Services.ServiceHost))!,
		];

		foreach (Assembly assembly in assemblies)
		{
			var serviceTypes = assembly.ExportedTypes.Where(m => m.GetCustomAttribute<ServiceAttribute>() is not null);

			foreach (Type serviceType in serviceTypes)
			{
				var serviceAttribute = serviceType.GetCustomAttribute<ServiceAttribute>();
				if (serviceAttribute is not null)
				{
					RegisterServiceFromAttribute(services, serviceAttribute, serviceType);
				}
			}
		}
	}

	private static void RegisterServiceFromAttribute(IServiceCollection services, ServiceAttribute attribute, Type implementationType)
	{
		// Assuming the service is registered against its first implemented interface
		var serviceType = implementationType.GetInterfaces().FirstOrDefault() ?? implementationType;

		switch (attribute.Lifetime)
		{
			case ServiceLifetime.Transient:
				services.AddTransient(serviceType, implementationType);
				break;
			case ServiceLifetime.Singleton:
				services.AddSingleton(serviceType, implementationType);
				break;
			case ServiceLifetime.Scoped:
				services.AddScoped(serviceType, implementationType);
				break;
			default:
				// Any lifetime value outside the three known ones stops container setup with an
				// exception.
				throw new ArgumentOutOfRangeException();
		}
	}

	private static void ConfigureAnalytics(IServiceCollection services)
	{
		PritaVo.Core.Analytics.Client = new AnalyticsClient(new EventRepository());
		// Registering the existing instance makes the container hand out the same object as the
		// static Analytics.Client.
		services.AddSingleton(typeof(IAnalyticsClient), PritaVo.Core.Analytics.Client);
	}

	private static void ConfigureLogging(ILoggingBuilder logging)
	{
		logging.ClearProviders();
		logging.AddProvider(new LegacyLoggerProvider());
	}
}
