// Stand-in for StructureMap 2.6's HttpContextScoped() lifecycle, which StructureMap 4.7.1 left out of its core:
// one 4.7.1 LifecycleObjectCache per request, kept in HttpContext.Current.Items.
using System;
using System.Web;
using StructureMap.Pipeline;

namespace StructureMap.Web.Pipeline
{
    public class HttpContextLifecycle : ILifecycle
    {
        private const string ItemKey = "StructureMap.Shim.HttpContextLifecycle";

        public string Description
        {
            get { return "HttpContext"; }
        }

        public void EjectAll(ILifecycleContext context)
        {
            FindCache(context).DisposeAndClear();
        }

        public IObjectCache FindCache(ILifecycleContext context)
        {
            var http = HttpContext.Current;
            if (http == null)
                throw new InvalidOperationException("An HttpContext-scoped instance was asked for outside of an HTTP request.");

            var cache = http.Items[ItemKey] as IObjectCache;
            if (cache == null)
            {
                cache = new LifecycleObjectCache();
                http.Items[ItemKey] = cache;
            }
            return cache;
        }
    }
}
