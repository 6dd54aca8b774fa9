using Talletra.Extend;
using UnityEngine;

namespace Talletra.Flows
{
	/// <summary>
	/// Holds a wait action until a unit is chosen. It forwards the multiplier to that action, then
	/// returns the action so the chain continues on it.
	/// </summary>
	public class TimeUnitConnector<TPrevious> : IFluentInterface, ITimeUnitConnector<TPrevious>
		where TPrevious: IExpectTimeUnitMultiplier
	{
		private TPrevious _previous;


		public TimeUnitConnector(TPrevious previous)
		{
			_previous = previous;
		}

		TPrevious IExposeObject<TPrevious>.GetExposedObject()
		{
			return _previous;
		}


		void ITimeUnitConnector<TPrevious>.SetTimeUnitMultiplier(float multiplier)
		{
			_previous.SetTimeUnitMultiplier(multiplier);
		}
	}
}
