/*
 * Context wraps a parent flow builder in a new FlowBuilder that carries an optional context name.
 */
namespace Talletra.Flows
{
    public static class ContextKeywordExtensions
    {
        public static IFlowBuilder Context(this IFlowBuilder parentFlow, string contextName = null)
        {
            return new FlowBuilder(parentFlow, contextName);
        }
    }
}
