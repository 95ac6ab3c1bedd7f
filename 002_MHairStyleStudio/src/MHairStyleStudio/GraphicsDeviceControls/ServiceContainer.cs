using System;
using System.Collections.Generic;

namespace MHairStyleStudio.GraphicsDeviceControls
{
    /// <summary>
    /// Implements IServiceProvider.
    /// This is a very simple collection, where services are objects
    /// stored under a Type key. You can use any object as a service:
    /// the object does not have to support any special interfaces.
    /// </summary>
    public class ServiceContainer : IServiceProvider
    {
        /// <summary>
        /// Add a service.
        /// </summary>
        /// <typeparam name="T">The type of the service to add.</typeparam>
        /// <param name="service">The service to add.</param>
        public void AddService<T>(T service)
        {
            // Keyed by the static type T, not the runtime type. Adding the same T twice throws
            // ArgumentException.
            services.Add(typeof(T), service);
        }


        /// <summary>
        /// Gets the specified service.
        /// </summary>
        /// <param name="serviceType">The service to get.</param>
        /// <returns>The service object.</returns>
        public object GetService(Type serviceType)
        {
            object service;

            // Unregistered types return null instead of throwing.
            services.TryGetValue(serviceType, out service);

            return service;
        }


        // The underlying dictionary used to implement this simple service provider.
        private Dictionary<Type, object> services = new Dictionary<Type, object>();
    }
}
