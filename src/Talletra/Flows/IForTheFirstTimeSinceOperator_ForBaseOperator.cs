namespace Talletra.Flows
{
	public interface IForTheFirstTimeSinceOperator_ForBaseOperator : INamedObject
	{
		/// <summary>
		/// Register the fact that the operator has been executed.
		/// </summary>
		/// <returns>true if the operator has not received an execution since its activation.</returns>
		bool RegisterBaseOperatorExecution();
	}
}
