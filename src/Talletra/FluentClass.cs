using System.ComponentModel;
using Talletra.Extend;

namespace Talletra
{
	/// <summary>
	/// Base of fluent API classes: hides the object members from completion in fluent chains.
	/// </summary>
	public abstract class FluentClass : IFluentInterface
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override string ToString()
		{
			return base.ToString();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
