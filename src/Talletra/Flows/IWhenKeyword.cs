namespace Talletra.Flows
{
    /// <summary>
    /// Event builder keyword that also accepts an output finite action manager.
    /// </summary>
    public interface IWhenKeyword<TSubject> : IEventBuilderKeyword<TSubject>, IAcceptOutputFiniteActionManager
        where TSubject : IFlowSubject
    {
    }
}
