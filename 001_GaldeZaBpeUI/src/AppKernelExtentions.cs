/*
 * Lets any object resolve types from the shared AppBpeModule kernel through extension methods; the
 * receiver is ignored and only gives a call site.
 */
using Ninject;
using Ninject.Parameters;
using System.Collections.Generic;
using System.Linq;

namespace GaldeZa.Bpe.UI
{
    static class AppKernelExtentions
    {
        public static TT Resolve<TT>(this object anyClass, params KeyValuePair<string, object>[] parameters)
        {
            // Each pair becomes a ConstructorArgument matched by parameter name, e.g. ("codigo",
            // 5) feeds 5 to a constructor parameter named codigo.
            var kernelParameters = parameters.Select(keyValuePair => new ConstructorArgument(keyValuePair.Key, keyValuePair.Value)).Cast<IParameter>().ToArray();
            return AppBpeModule.Instance.Get<TT>(kernelParameters);
        }

        public static IKernel CurrentKernel(this object anyClass)
        {
            return AppBpeModule.Instance;
        }
    }
}
