// Stand-in for the RetailHero POS SDK (RetailHero.POS.Core.Shared): the service container and the
// settings that the POS fills in when it starts. The host registers its services with Register.
using System;
using System.Collections.Generic;

namespace RetailHero.POS.Core.Shared.Services
{
    public class ServiceProvider
    {
        public static readonly ServiceProvider Instance = new ServiceProvider();
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void Register(Type serviceType, object service) { services[serviceType] = service; }
        public bool IsRegistered(Type serviceType) { return services.ContainsKey(serviceType); }
        public object GetService(Type serviceType) { return IsRegistered(serviceType) ? services[serviceType] : null; }
    }
}

namespace RetailHero.POS.Core.Shared.Helpers
{
    public static class RHSettingsBase
    {
        public static string ConnectionString { get; set; } = "";
    }
}
