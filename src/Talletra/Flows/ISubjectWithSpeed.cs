/*
 * Flow subject that exposes its speed as a float variable.
 */
namespace Talletra.Flows
{
    public interface ISubjectWithSpeed : IFlowSubject
    {
        IValueVariable<float> Speed();
    }
}
