/*
 * Registers hosted services in the container and then starts or stops all of them from the built
 * provider. StartHost calls Start in registration order, and StopHost calls Stop in the reverse
 * order, so a service started later is stopped first.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using System.Linq;

namespace Brarovo.Front.Api.EfstaFr.Extension
{
    internal static class AppHostExtension
    {
        public static IServiceCollection AddHostedService<THostedService>(this IServiceCollection services)
            where THostedService : class, Interfaces.IHostedService
        {
            if (services == null)
            {
                throw new ArgumentNullException();
            }

            // TryAddEnumerable skips a descriptor whose service and implementation types are
            // already registered, so registering one type twice still gives a single singleton.
            services.TryAddEnumerable(ServiceDescriptor.Singleton<Interfaces.IHostedService, THostedService>());

            return services;
        }


        public static void StartHost(this IServiceProvider services)
        {
            var hostedServices = services.GetServices<Interfaces.IHostedService>();

            foreach (var hostedService in hostedServices)
            {
                hostedService.Start();
            }
        }

        public static void StopHost(this IServiceProvider services)
        {
            // With services registered as A then B, Stop runs on B first, then on A.
            var hostedServices = services
                .GetServices<Interfaces.IHostedService>()
                .Reverse();

            foreach (var hostedService in hostedServices)
            {
                hostedService.Stop();
            }
        }
    }
}
