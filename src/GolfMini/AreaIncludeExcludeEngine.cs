/*
 * Tracks whether one object is inside an area built from the trigger colliders of a container's
 * children. Children whose names contain "area" are include colliders, unless the name also
 * contains "exclude", which makes them exclude colliders. The engine registers itself with the
 * collision detector for each of these children. Trigger enter and exit events then adjust counts
 * of the include and exclude colliders the object touches. Only a change in the resulting inside
 * or outside state records the object's position and fires EnteredArea or LeftArea.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Talletra.Logging;
using Talletra;
using Talletra.Flows;

namespace GolfMini
{
	public class AreaIncludeExcludeEngine : ITriggerConsumer
	{
		private GameObject _areaContainer, _objectToTrack;
		private List<Collider> _includeColliders, _excludeColliders;
		private SimpleEvent _leftArea, _enteredArea;
		private ICollisionDetector _collisionDetector;
		private int _numberOfIncludeAreasTouched, _numberOfExcludeAreasTouched;
		private bool _isObjectInArea = false;
		private Vector3 _positionWhereLastEnteredArea, _positionWhereLastLeftArea;

	
		public AreaIncludeExcludeEngine(GameObject objectToTrack, GameObject areaContainer, ICollisionDetector collisionDetector, bool isObjectInitiallyInArea = false)
		{
			_objectToTrack = objectToTrack;
			_areaContainer = areaContainer;
			// An object that starts in the area counts as touching one include collider, so the
			// first trigger event keeps it inside until it leaves that collider.
			_isObjectInArea = isObjectInitiallyInArea;
			_numberOfIncludeAreasTouched = isObjectInitiallyInArea ? 1 : 0;
			_collisionDetector = collisionDetector;
			_leftArea = new SimpleEvent(string.Format("left area of {0}", areaContainer.name));
			_enteredArea = new SimpleEvent(string.Format("entered area of {0}", areaContainer.name));
			_includeColliders = registerAndGetColliders(false);
			_excludeColliders = registerAndGetColliders(true);

			ILogger l = Logger.Current;
			l.Info("Found {0} include area colliders for {1}: {2}", _includeColliders.Count, areaContainer.name, string.Join(", ", _includeColliders.ConvertAll(x => x.name).ToArray()));
			l.Info("Found {0} exclude area colliders for {1}: {2}", _excludeColliders.Count, areaContainer.name, string.Join(", ", _excludeColliders.ConvertAll(x => x.name).ToArray()));
		}

		#region ITriggerConsumer implementation
		void ITriggerConsumer.HandleTriggerEnter(GameObject baseObject, Collider otherCollider)
		{
			// Events from other objects leave the counts unchanged, so the check that follows
			// reports no change for them.
			if (otherCollider.gameObject == _objectToTrack)
			{
				if (_includeColliders.Contains(baseObject.collider))
					_numberOfIncludeAreasTouched++;
				else if (_excludeColliders.Contains(baseObject.collider))
					_numberOfExcludeAreasTouched++;
			}
			checkIfObjectInAreaAndNotify();
		}

		void ITriggerConsumer.HandleTriggerExit(GameObject baseObject, Collider otherCollider)
		{
			if (otherCollider.gameObject == _objectToTrack)
			{
				if (_includeColliders.Contains(baseObject.collider))
					_numberOfIncludeAreasTouched--;
				else if (_excludeColliders.Contains(baseObject.collider))
					_numberOfExcludeAreasTouched--;
			}
			checkIfObjectInAreaAndNotify();
		}

		/// <summary>
		/// Stay events are ignored, so the counts depend on every enter having a matching exit.
		/// </summary>
		void ITriggerConsumer.HandleTriggerStay(GameObject baseObject, Collider otherCollider)
		{
		}
		#endregion

		#region public properties
		public SimpleEvent LeftArea { get { return _leftArea; } }
		public Vector3 PositionWhereLastLeftArea { get { return _positionWhereLastLeftArea; } }
		public SimpleEvent EnteredArea { get { return _enteredArea; } }
		public Vector3 PositionWhereLastEnteredArea { get { return _positionWhereLastEnteredArea; } }
		public bool IsObjectInArea { get { return _isObjectInArea; } }
		#endregion

		private List<Collider> registerAndGetColliders(bool getExcludeTypeColliders)
		{
			List<Collider> result = new List<Collider>();
			foreach (Transform childTransform in _areaContainer.transform)
			{
				// The name tests are case-sensitive. "area1" is an include collider,
				// "area_exclude" is an exclude collider, and "exclude" alone is skipped because it
				// lacks "area".
				if (childTransform.name.Contains("area") && (getExcludeTypeColliders == childTransform.name.Contains("exclude")))
				{
					result.Add(childTransform.collider);
					_collisionDetector.DetectTriggerCollisionsFor(childTransform.gameObject, this);
				}
			}
			return result;
		}
		
		private void checkIfObjectInAreaAndNotify()
		{
			// Worked case: with 2 include colliders and 1 exclude collider touched, the object is
			// outside. When the exclude collider exits, the counts become 2 and 0, so the object
			// is inside and EnteredArea fires.
			bool isObjectInArea = (_numberOfIncludeAreasTouched > 0) && (_numberOfExcludeAreasTouched == 0);
			// Entering a second overlapping include collider keeps the state true, so no second
			// EnteredArea fires.
			if (isObjectInArea != _isObjectInArea)
			{
				_isObjectInArea = isObjectInArea;
				if (isObjectInArea)
				{
					_positionWhereLastEnteredArea = _objectToTrack.transform.position;
					_enteredArea.Trigger();
				}
				else
				{
					_positionWhereLastLeftArea = _objectToTrack.transform.position;
					_leftArea.Trigger();
				}
			}
		}
	}
}
