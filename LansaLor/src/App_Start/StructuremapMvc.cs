/*
 * Builds one container through IoC.Initialize and gives it to both the MVC and the Web API
 * resolvers, so controllers of either kind resolve from the same container.
 */
using LansaLor.DependencyResolution;
using StructureMap;
using System.Web.Http;
using System.Web.Mvc;

namespace LansaLor.App_Start {
    public static class StructuremapMvc {

        public static void Start() {
            var container = IoC.Initialize();
            DependencyResolver.SetResolver(new StructureMapDependencyResolver(container));
            GlobalConfiguration.Configuration.DependencyResolver = new StructureMapDependencyResolver(container);
        }
    }
}
