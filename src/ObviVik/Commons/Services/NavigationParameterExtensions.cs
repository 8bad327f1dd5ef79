/*
 * Registers the parameter queue service. It also registers, as transient, every type in the given
 * assemblies that implements INavigationParameter, with a factory that pops the next queued value
 * of that type from the service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace ObviVik.Commons.Services
{
    public static class NavigationParameterExtensions
    {
        public static IServiceCollection AddNavigationParametersResolution(this IServiceCollection services,
            params Assembly[] assemblies)
        {
            services.AddSingleton<INavigationParameterService, NavigationParameterService>();

            var types = assemblies.SelectMany(assembly => assembly.GetNavigationParametersTypes()).ToList();
            // When no assemblies are passed, the assembly containing this code is scanned instead.
            if (assemblies.Length is 0)
                types.AddRange(Assembly.GetExecutingAssembly().GetNavigationParametersTypes());

            foreach (var type in types)
            {
                services.AddTransient(
                    type.AsType(),
                    s => s.GetService<INavigationParameterService>().Resolve(type.AsType())
                );
            }

            return services;
        }

        internal static IEnumerable<TypeInfo> GetNavigationParametersTypes(this Assembly assembly) =>
            from type in assembly.DefinedTypes
            where typeof(INavigationParameter).IsAssignableFrom(type) && type != typeof(INavigationParameter)
            select type;
    }
}
