/*
 * Fluent boolean setting that has its own flag plus a read-only value combined with its ancestors.
 */
using Talletra.Extend;

namespace Talletra.Flows
{
	public interface IBooleanConfigVariable : IFluentInterface
	{
        bool Enabled { get; set; }
        bool EnabledWithAncestors { get; }
	}
}
