namespace Talletra.Flows
{
    /// <summary>
    /// Anything a flow can be about: a game object, an event, a variable, a controller.
    /// </summary>
    public interface IFlowSubject : INamedObject
    {
    }
}
