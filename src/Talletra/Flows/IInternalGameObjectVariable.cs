/*
 * Assembly-internal hook for refreshing a game object variable.
 */
namespace Talletra.Flows
{
    internal interface IInternalGameObjectVariable
    {
        void Update();
    }
}
