/*
 * Builds the application's StructureMap container in two passes and adapts it to Web API
 * dependency resolution. Initialize registers scanned and explicit bindings first, then Configure
 * adds the authentication bindings and the two named profiles. Only after that does it choose the
 * active profile from the profile setting, so interfaces such as IAchManager and IPayments resolve
 * to real or stub types depending on configuration. StructureMapDependencyResolver gives Web API a
 * nested child container for each request, and StructureMapDependencyScope passes lookups and
 * disposal to whichever container it wraps.
 */
namespace LansaLor.DependencyResolution
{
    using MelneRex.Cryptography;
    using LansaLor.SWSBill;
    using LansaLor.SWSCore;
    using LansaLor.SWSWrappers;
    using LansaLor.SWSWrappers.Debug;
    using StructureMap;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Web.Http.Dependencies;
    using Authentication;
    using CommonServiceLocator;
    using System.Web;

    public static class IoC
    {
        public static IContainer Initialize()
        {
            // These names must match the names given to x.Profile below and the values used in the
            // profile setting.
            const string ProductionProfile = "Production";
            const string DebugProfile = "Debug";

            // Any types not already explicitly registered will be initialized with default settings. This works because we don't pass any explicit
            // constructor arguments; StructureMap is smart enough to figure that out from the default constructor. The obvious downside here is
            // that it's not always clear where our dependencies are defined, e.g. on the web page, the registration might indicate that IFormsAuthenticationService
            // is initialized with a concrete FormsAuthenticationService, but it might really be initialized with a different concrete type.
            ObjectFactory.Initialize((x =>
            {
                x.Scan(scan =>
                {
                    scan.TheCallingAssembly();
                    scan.WithDefaultConventions();
                    scan.SingleImplementationsOfInterface();
                });

                x.For<IPasswordHasher>().Use<PasswordHasher>();
                // As a singleton, the settings are read once on first resolution, so later changes
                // to them are not seen by this shared instance.
                x.For<AchTransactionWrapper.AchInfo>()
                    .Singleton()
                    .Use(c => _GetAchInfo(c.GetInstance<IAppSettings>(), DebugProfile));

                x.For<ILocalDiskAccess>().Use<LocalDiskAccess>();

                // Each wrapper is built from HttpContext.Current and cached per request, so these
                // types must be resolved only while a request is running.
                x.For<HttpContextBase>().HttpContextScoped().Use(() => new HttpContextWrapper(HttpContext.Current));
                x.For<HttpServerUtilityBase>().HttpContextScoped().Use(() => new HttpServerUtilityWrapper(HttpContext.Current.Server));
                x.For<HttpApplicationStateBase>().HttpContextScoped().Use(() => new HttpApplicationStateWrapper(HttpContext.Current.Application));
                x.For<HttpRequestBase>().HttpContextScoped().Use(() => new HttpRequestWrapper(HttpContext.Current.Request));
                x.For<HttpResponseBase>().HttpContextScoped().Use(() => new HttpResponseWrapper(HttpContext.Current.Response));
                // GetIoCSession can return null, so consumers of HttpSessionStateBase may receive
                // null.
                x.For<HttpSessionStateBase>().HttpContextScoped().Use(GetIoCSession);
                // The lambda runs on every resolution, so each consumer gets a new factory built
                // from a fresh GetConnStrMain call.
                x.For<ILansaLorDbConnectionFactory>().Use(() => new LansaLorDbConnectionFactory(Database.GetConnStrMain()));
                x.For<IQualelixDocsDbConnectionFactory>().Use(() => new LansaLorDbConnectionFactory(Database.GetConnStrDocs()));
                x.For<Func<string, IEncryptable>>().Use((salt => new Encryptor(salt)));
            }));

            ObjectFactory.Configure((x =>
            {
                _ConfigureAuthenticationDependencies(x);
                _ConfigureProductionProfile(x, ProductionProfile);
                _ConfigureDebugProfile(x, DebugProfile);
            }));

            ObjectFactory.Container.Name = "LansaLor Factory";
            AppSettings settings = new AppSettings();
            // This is set after Configure so both profiles already exist; a missing setting
            // selects Production.
            ObjectFactory.Profile = settings.GetString(WebConstants.StructureMapProfileKey, ProductionProfile);

            return ObjectFactory.Container;
        }

        private static HttpSessionStateBase GetIoCSession()
        {
            HttpSessionStateBase ioCSession = null;
            if (HttpContext.Current.Session != null)
            {
                ioCSession = new HttpSessionStateWrapper(HttpContext.Current.Session);
            }

            return ioCSession;
        }

        /// <summary>
        /// AvsMethod falls back to a fixed default when unset; Debug is true only when the profile
        /// setting equals the Debug profile name exactly, by the ordinal comparison of ==.
        /// </summary>
        private static AchTransactionWrapper.AchInfo _GetAchInfo(IAppSettings settings, string debugProfile)
        {
            return new AchTransactionWrapper.AchInfo
            {
                AvsMethod = settings.GetString("AchAddressVerificationMethod", "20000"),
                Debug = settings.GetString(WebConstants.StructureMapProfileKey) == debugProfile
            };
        }

        private static void _ConfigureAuthenticationDependencies(ConfigurationExpression x)
        {
            x.Scan(s =>
            {
                s.AssemblyContainingType<AppUser>();
                s.SingleImplementationsOfInterface();
            });

            // Unlike the factory registered in Initialize, this passes a ready-made instance, so
            // the connection string is read once at configuration time and every resolution shares
            // that factory.
            x.For<IAuthenticationDbConnectionFactory>().Use(new AuthenticationDbConnectionFactory(Database.GetConnStrMain()));
            x.For<IPrincipalSource>().Use<CookiePrincipalSource>();
        }

        private static void _ConfigureProductionProfile(ConfigurationExpression x, string productionProfile)
        {
            x.Profile(productionProfile, p =>
            {
                p.For<IAchManager>().Use<ACHManager>();
                p.For<IAchTransaction>().Use<AchTransactionWrapper>();
                p.For<IPayments>().Use<Payments>();
                p.For<ICreditCard>().Use<CreditCard>();
            });
        }

        private static void _ConfigureDebugProfile(ConfigurationExpression x, string debugProfile)
        {
            x.Profile(debugProfile, p =>
            {
                // The stub is built once during configuration, so every resolution in the Debug
                // profile shares it; its log goes to the desktop folder of the account running the
                // process.
                var achManagerStub = new AchManagerStub
                {
                    CreditCardsShouldUseTokens = true,
                    LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "AchManagerStub.log")
                };

                p.For<IAchManager>().Use(achManagerStub);

                var achTransactionStub = new AchTransactionStub(false);
                p.For<IAchTransaction>().Use(achTransactionStub);

                p.For<IPayments>().Use<PaymentsStub>();
                p.For<ICreditCard>().Use<CreditCard>();
            });
        }
    }

    /*
     The purpose of this class is to facilitate creation of the "nested" child container for each HTTP request as well as to resolve
     dependencies registered in the container.
    */
    public class StructureMapDependencyResolver : StructureMapDependencyScope, IDependencyResolver
    {
        public StructureMapDependencyResolver(IContainer container)
            : base(container) { }

        public IDependencyScope BeginScope()
        {
            // Each scope wraps a new nested container taken from the root, so objects it creates
            // are disposed with the scope, not with the application container.
            return new StructureMapDependencyResolver(Container.GetNestedContainer());
        }
    }

    public class StructureMapDependencyScope : ServiceLocatorImplBase, IDependencyScope
    {
        protected readonly IContainer Container;

        public StructureMapDependencyScope(IContainer container)
        {
            if (container == null)
                throw new ArgumentNullException("container");

            Container = container;
        }

        public void Dispose()
        {
            Container.Dispose();
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return Container.GetAllInstances(serviceType).Cast<object>();
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return Container.GetAllInstances(serviceType).Cast<object>();
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            // With no key, interfaces and abstract types use TryGetInstance, so an unregistered
            // one yields null and Web API can fall back to its own default. Concrete types use
            // GetInstance, which StructureMap can build without a registration. A non-empty key
            // asks for the named instance.
            return string.IsNullOrEmpty(key) ? (serviceType.IsAbstract || serviceType.IsInterface) ? Container.TryGetInstance(serviceType) : Container.GetInstance(serviceType) : Container.GetInstance(serviceType, key);
        }
    }
}
