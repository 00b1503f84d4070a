// Stand-in for the static StructureMap 2.6 ObjectFactory, which StructureMap 4 no longer has. It keeps one
// StructureMap 4.7.1 Container and hands every call on to it; setting Profile switches to that 4.7.1 profile.
using System;

namespace StructureMap
{
    public static class ObjectFactory
    {
        private static readonly object _lock = new object();
        private static IContainer _root;
        private static IContainer _active;
        private static string _profile;

        public static void Initialize(Action<ConfigurationExpression> action)
        {
            lock (_lock)
            {
                _root = new Container(action);
                _active = _root;
                _profile = null;
            }
        }

        public static void Configure(Action<ConfigurationExpression> action)
        {
            _Root.Configure(action);
        }

        // The container the code resolves from: the chosen profile's once Profile is set, else the root one.
        public static IContainer Container
        {
            get
            {
                var root = _Root;
                return _active ?? root;
            }
        }

        public static string Profile
        {
            get { return _profile; }
            set
            {
                lock (_lock)
                {
                    var root = _Root;
                    _active = string.IsNullOrEmpty(value) ? root : root.GetProfile(value);
                    _profile = value;
                }
            }
        }

        public static T GetInstance<T>()
        {
            return Container.GetInstance<T>();
        }

        public static T TryGetInstance<T>()
        {
            return Container.TryGetInstance<T>();
        }

        private static IContainer _Root
        {
            get
            {
                lock (_lock)
                {
                    if (_root == null)
                    {
                        _root = new Container();
                        _active = _root;
                    }
                    return _root;
                }
            }
        }
    }
}
