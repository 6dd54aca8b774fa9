using System.ComponentModel;

namespace Talletra
{
	/// <summary>
	/// Supplies a name, with the getter hidden from editor completion.
	/// </summary>
	public interface INamedObject
	{
        [EditorBrowsable(EditorBrowsableState.Never)]
        string GetName();
	}
}
