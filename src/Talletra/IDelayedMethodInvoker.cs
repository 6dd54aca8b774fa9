using System;

namespace Talletra
{
	/// <summary>
	/// Actions are tracked by the returned integer ID for rescheduling or queries.
	/// </summary>
	public interface IDelayedMethodInvoker
	{
		/// <summary>
		/// Call an action after the delay specified on the call.
		/// </summary>
		/// <param name="timeToWaitBeforeCall">The delay that has to occur before the action is called</param>
		/// <param name="actionDelegate">An action for the method to call</param>
		/// returns an ActionID
		int InvokeLater(Action actionDelegate, float timeToWaitBeforeCall = 0.001f);

		/// <summary>
		/// Update the waiting time for the actionID
		/// </summary>
		/// <param name="actionID">Action identifier.</param>
		/// <param name="timeToWait">New waiting time to wait.</param>
		void UpdateTimeToWaitForActionID(int actionID, float timeToWait);

		/// <summary>
		/// Gets the time left for the specified actionID.
		/// </summary>
		/// <returns>The time left for actionID</returns>
		/// <param name="actionID">Action identifier.</param>
		float GetTimeLeftForActionID(int actionID);
	}
}
