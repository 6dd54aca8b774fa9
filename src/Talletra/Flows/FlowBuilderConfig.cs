/*
 * Holds one flow builder's settings as a chain to its parent's config. An unset value is read from
 * the parent on every access, so a later change in the parent shows through until this level sets
 * its own. The three boolean switches are built over the parent's variables. Logger is always the
 * process-wide Logger.Current.
 */
namespace Talletra.Flows
{
    /// <summary>
    /// Settings of a flow builder. ReentranceMode and TimeProvider come from the parent builder
    /// until set here; the switches combine with the parent's.
    /// </summary>
    public class FlowBuilderConfig : FluentClass, IFlowBuilderConfig
    {
        private IFlowBuilderConfig _parent;
        private ReentranceMode? _reentranceMode;
        private ITimeProvider _timeProvider;

        public FlowBuilderConfig(IFlowBuilderConfig parent)
        {
            _parent = parent;
            FlowExecution = new BooleanConfigVariable(parent == null ? null : parent.FlowExecution);
            FlowTriggersLog = new BooleanConfigVariable(parent == null ? null : parent.FlowTriggersLog);
            FlowLogSections = new BooleanConfigVariable(parent == null ? null : parent.FlowLogSections);
        }

        public ReentranceMode ReentranceMode
        {
            get
            {
                if (_reentranceMode.HasValue)
                    return _reentranceMode.Value;
                // If no level sets a mode, the result is Drop. A child of a parent set to Stack
                // reads Stack until it sets its own mode.
                return _parent == null ? ReentranceMode.Drop : _parent.ReentranceMode;
            }
            set { _reentranceMode = value; }
        }

        public ITimeProvider TimeProvider
        {
            get
            {
                // Unlike ReentranceMode there is no default: a root config with nothing set
                // returns null.
                if (_timeProvider != null || _parent == null)
                    return _timeProvider;
                return _parent.TimeProvider;
            }
            // Assigning null makes the getter fall back to the parent again.
            set { _timeProvider = value; }
        }

        public Logging.ILogger Logger
        {
            get { return Talletra.Logging.Logger.Current; }
        }

        public IBooleanConfigVariable FlowExecution { get; private set; }
        public IBooleanConfigVariable FlowTriggersLog { get; private set; }
        public IBooleanConfigVariable FlowLogSections { get; private set; }
    }
}
