namespace Talletra.Flows
{
    /// <summary>
    /// Entry point of the flow DSL (When, If, Context, NamedFlow). A builder gives its flows the
    /// event dispatcher that steps progressive actions, the collision detector of hit/touch
    /// events, and a config; children get these from their parent unless given their own.
    /// </summary>
    public class FlowBuilder : FluentClass, IFlowBuilder
    {
        private static FlowBuilder _rootContext;

        private IFlowBuilder _parent;
        private string _contextName;
        private string _flowName = string.Empty;
        private IMonoBehaviourEventDispatcher _mbed;
        private ICollisionDetector _collisionDetector;
        private FlowBuilderConfig _config;
        private MonoBehaviourEventDispatcher _persistentDispatcher;

        /// <summary>
        /// The ancestor of every builder: the persistent dispatcher, a CollisionDetector and Unity's
        /// time. Its config switches (e.g. FlowTriggersLog) apply to all flows.
        /// </summary>
        public static IFlowBuilder RootContext
        {
            get
            {
                if (_rootContext == null)
                {
                    _rootContext = new FlowBuilder();
                }
                return _rootContext;
            }
        }

        private FlowBuilder()
        {
            _collisionDetector = new CollisionDetector();
            _config = new FlowBuilderConfig(null);
            _config.TimeProvider = new UnityTimeProvider();
        }

        /// <summary>
        /// A context under RootContext; a null name adds nothing to log section names.
        /// </summary>
        public FlowBuilder(string contextName)
            : this(RootContext, contextName)
        {
        }

        /// <summary>
        /// A context under parent, sharing its services; its config starts as the parent's.
        /// </summary>
        public FlowBuilder(IFlowBuilder parent, string contextName)
        {
            _parent = parent;
            _contextName = contextName;
            _config = new FlowBuilderConfig(parent.Config);
        }

        /// <summary>
        /// A context under RootContext with its own dispatcher (e.g. a scene's), collision
        /// detector and time provider.
        /// </summary>
        public FlowBuilder(IMonoBehaviourEventDispatcher mbed, ICollisionDetector collisionDetector, ITimeProvider timeProvider)
            : this(RootContext, null)
        {
            _mbed = mbed;
            _collisionDetector = collisionDetector;
            _config.TimeProvider = timeProvider;
        }

        public IMonoBehaviourEventDispatcher GetMBED()
        {
            if (_mbed != null)
            {
                return _mbed;
            }
            if (_parent != null)
            {
                return _parent.GetMBED();
            }
            // The root looks the persistent dispatcher up again once it has been destroyed.
            if (_persistentDispatcher == null)
            {
                _persistentDispatcher = TalletraContainer.GetPersistentScriptInstance<MonoBehaviourEventDispatcher>();
            }
            return _persistentDispatcher;
        }

        public ICollisionDetector GetCollisionDetector()
        {
            if (_collisionDetector != null || _parent == null)
            {
                return _collisionDetector;
            }
            return _parent.GetCollisionDetector();
        }

        public string GetNextFlowName()
        {
            return _flowName;
        }

        public IFlowBuilderConfig Config
        {
            get { return _config; }
        }

        /// <summary>
        /// A child builder whose flows are named name (in trigger logs and log sections).
        /// </summary>
        public IFlowBuilder NamedFlow(string name)
        {
            var child = new FlowBuilder(this, null);
            child._flowName = name;
            return child;
        }

        public string ContextName
        {
            get { return _contextName; }
        }

        public IFlowBuilder BaseFlowBuilder
        {
            get { return _parent; }
        }
    }
}
