/*
 * Configuration for a flow builder. The reentrance mode and the time source can be set, while the
 * logger and the boolean switches for execution and logging are read-only references whose flags
 * are changed in place.
 */
using Talletra.Extend;

namespace Talletra.Flows
{
    public interface IFlowBuilderConfig : IFluentInterface
    {
        ReentranceMode ReentranceMode { get; set; }
        ITimeProvider TimeProvider { get; set; }
        Logging.ILogger Logger { get; }
        IBooleanConfigVariable FlowExecution { get; }
        IBooleanConfigVariable FlowTriggersLog { get; }
        IBooleanConfigVariable FlowLogSections { get; }
    }
}
