/*
 * Fires PassedThrough once the tracked object has entered every area in the given list since the
 * last Reset, in any order. A flow rule is attached to the EnteredArea event of each area, and
 * each rule records its area in a list of distinct entries.
 */
using System;
using System.Collections.Generic;
using Talletra;
using Talletra.Flows;
using Talletra.Logging;

namespace GolfMini
{
	public class ObstaclePath
	{
		private bool _passedThroughCorrectly = false;
		private List<AreaIncludeExcludeEngine> _objectsPassed;
		private SimpleEvent _passedThrough;
		
		public ObstaclePath(List<AreaIncludeExcludeEngine> path, IFlowBuilder f)
		{
			_objectsPassed = new List<AreaIncludeExcludeEngine>();
			_passedThrough = new SimpleEvent("passed through obstacle path");

			// Reset needs _objectsPassed to exist, so the list is created before this call.
			Reset();

			foreach (var pathItem in path)
			{
				f.When (pathItem.EnteredArea)
					.Do (
					    () =>
						{
							// Re-entering an area already recorded does not add it again.
							if (!_objectsPassed.Contains(pathItem))
								_objectsPassed.Add(pathItem);
							// Example: for the path A, B, C, the entries A, B, A, C give the list
							// A, B, C with a count of 3, which fires the event. Later entries keep
							// the count at 3 and fire it again.
							if (_objectsPassed.Count == path.Count)
							{
								_passedThroughCorrectly = true;
								_passedThrough.Trigger();
							}
						});
			}
		}
		
		public SimpleEvent PassedThrough { get { return _passedThrough; } }

		public void Reset ()
		{
			_objectsPassed.Clear ();
			_passedThroughCorrectly = false;
		}
		
		public bool PassedThroughCorrectly
		{
			get
			{
				return _passedThroughCorrectly;
			}
		}
	}
}
