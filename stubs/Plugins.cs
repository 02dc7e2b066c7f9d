// Stand-in for the host program's plug-in types: the attribute it looks for and the registry it hands in.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);
    }

    public class ServiceRegistry : IServiceRegistry
    {
        private readonly Dictionary<Type, object> _Instances = new Dictionary<Type, object>();

        public void RegisterInstance<T>(T instance)
        {
            this._Instances[typeof(T)] = instance;
        }

        public T Resolve<T>()
        {
            return (T)this._Instances[typeof(T)];
        }
    }
}
