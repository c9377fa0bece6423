// Stand-in for Ninject, the dependency-injection container (not served by the package registry
// here): bindings to a type, to itself or to a method, singleton scope, modules, constructor
// arguments, implicit self-binding of concrete classes, and the constructor with the most
// parameters that can be resolved.
namespace Ninject.Parameters
{
    public interface IParameter
    {
        string Name { get; }
        object Value { get; }
    }

    public class ConstructorArgument : IParameter
    {
        public ConstructorArgument(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
        IKernel Kernel { get; }
    }
}

namespace Ninject.Syntax
{
    using System;
    using Ninject.Activation;

    public interface IBindingInSyntax
    {
        void InSingletonScope();
    }

    public interface IBindingToSyntax<T>
    {
        IBindingInSyntax To<TImplementation>() where TImplementation : T;
        IBindingInSyntax ToSelf();
        IBindingInSyntax ToMethod(Func<IContext, T> method);
    }
}

namespace Ninject.Modules
{
    using Ninject.Syntax;

    public interface INinjectModule
    {
        void OnLoad(IKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule
    {
        protected IKernel Kernel { get; private set; }

        public abstract void Load();

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        protected IBindingToSyntax<T> Bind<T>()
        {
            return Kernel.Bind<T>();
        }
    }
}

namespace Ninject
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ninject.Activation;
    using Ninject.Modules;
    using Ninject.Parameters;
    using Ninject.Syntax;

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public interface IKernel
    {
        IBindingToSyntax<T> Bind<T>();
        T Get<T>(params IParameter[] parameters);
        object Get(Type service, params IParameter[] parameters);
    }

    public class StandardKernel : IKernel, IContext
    {
        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();
        private readonly object _lock = new object();

        public StandardKernel(params INinjectModule[] modules)
        {
            foreach (var module in modules)
                module.OnLoad(this);
        }

        public IKernel Kernel => this;

        /// <summary>
        /// A later binding of the same service replaces the earlier one.
        /// </summary>
        public IBindingToSyntax<T> Bind<T>()
        {
            // Ninject keeps every binding made for a service and throws ActivationException from
            // Get when more than one matches; this stub keeps only the last one.
            var binding = new Binding<T>();
            lock (_lock)
                _bindings[typeof(T)] = binding;
            return binding;
        }

        public T Get<T>(params IParameter[] parameters)
        {
            return (T)Get(typeof(T), parameters);
        }

        public object Get(Type service, params IParameter[] parameters)
        {
            lock (_lock)
            {
                if (_bindings.TryGetValue(service, out var binding))
                {
                    if (binding.Singleton && binding.Instance != null)
                        return binding.Instance;

                    var instance = binding.Method != null ? binding.Method(this) : Activate(binding.Implementation, parameters);
                    if (binding.Singleton)
                        binding.Instance = instance;
                    return instance;
                }

                if (IsSelfBindable(service))
                    return Activate(service, parameters);
            }

            throw new ActivationException("Error activating " + service.Name + ": no matching bindings are available.");
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray;
        }

        private bool CanResolve(Type type)
        {
            if (_bindings.TryGetValue(type, out var binding))
                return binding.Method != null || binding.Instance != null || ResolvableConstructor(binding.Implementation, new IParameter[0]) != null;

            return IsSelfBindable(type) && ResolvableConstructor(type, new IParameter[0]) != null;
        }

        private System.Reflection.ConstructorInfo ResolvableConstructor(Type type, IParameter[] parameters)
        {
            return type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => parameters.Any(a => a.Name == p.Name) || CanResolve(p.ParameterType)));
        }

        private object Activate(Type type, IParameter[] parameters)
        {
            var constructor = ResolvableConstructor(type, parameters)
                ?? throw new ActivationException("Error activating " + type.Name + ": no constructor can be resolved.");
            var arguments = constructor.GetParameters()
                .Select(p => parameters.FirstOrDefault(a => a.Name == p.Name)?.Value ?? Get(p.ParameterType))
                .ToArray();
            return constructor.Invoke(arguments);
        }

        private abstract class Binding
        {
            public Type Implementation;
            public Func<IContext, object> Method;
            public bool Singleton;
            public object Instance;
        }

        private class Binding<T> : Binding, IBindingToSyntax<T>, IBindingInSyntax
        {
            public IBindingInSyntax To<TImplementation>() where TImplementation : T
            {
                Implementation = typeof(TImplementation);
                return this;
            }

            public IBindingInSyntax ToSelf()
            {
                Implementation = typeof(T);
                return this;
            }

            public IBindingInSyntax ToMethod(Func<IContext, T> method)
            {
                Method = c => method(c);
                return this;
            }

            public void InSingletonScope()
            {
                Singleton = true;
            }
        }
    }
}
