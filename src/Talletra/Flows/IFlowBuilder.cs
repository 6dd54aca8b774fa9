/*
 * Root fluent builder for flows. It provides the event dispatcher, the collision detector,
 * generated flow names and the configuration, and it can start a named flow. It also carries a
 * context name and a reference to a base builder.
 */
using Talletra.Extend;
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IFlowBuilder : IFluentInterface 
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        IMonoBehaviourEventDispatcher GetMBED();
        [EditorBrowsable(EditorBrowsableState.Never)]
        ICollisionDetector GetCollisionDetector();

        [EditorBrowsable(EditorBrowsableState.Never)]
        string GetNextFlowName();

        IFlowBuilderConfig Config { get; }

		/// <summary>
		/// Returns a builder so that calls can keep chaining.
		/// </summary>
		IFlowBuilder NamedFlow(string name);

        [EditorBrowsable(EditorBrowsableState.Never)]
        string ContextName { get; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        IFlowBuilder BaseFlowBuilder { get; }
    }
}
