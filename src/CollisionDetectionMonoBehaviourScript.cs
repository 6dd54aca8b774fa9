/*
 * Forwards the physics and trigger callbacks Unity sends to this GameObject on to registered
 * consumer objects, passing each one this GameObject plus the Collision or Collider that Unity
 * supplied. Consumers are kept in two separate lists: one for solid collisions (enter and exit)
 * and one for triggers (enter, stay and exit). A consumer therefore only hears the kind of event
 * it registered for. Registration appends, consumers are called in registration order, and the
 * shown code has no way to remove one.
 */
using System.Collections.Generic;
using UnityEngine;
using Talletra;



    public class CollisionDetectionMonoBehaviourScript : MonoBehaviour
    {
        /// <summary>
        /// A consumer registered twice appears twice in this list and is called twice for each
        /// event.
        /// </summary>
        private List<ICollisionConsumer> _collisionConsumers = new List<ICollisionConsumer>();
        private List<ITriggerConsumer> _triggerConsumers = new List<ITriggerConsumer>();

        public void RegisterCollisionConsumer(ICollisionConsumer consumer)
        {
            _collisionConsumers.Add(consumer);
        }

        public void RegisterTriggerConsumer(ITriggerConsumer consumer)
        {
            _triggerConsumers.Add(consumer);
        }

        /// <summary>
        /// Unity calls this on the physics step where contact begins. Passing gameObject lets one
        /// consumer that watches several objects tell them apart.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            foreach (var consumer in _collisionConsumers)
            {
                consumer.HandleCollisionEnter(gameObject, collision);
            }
        }

        void OnCollisionExit(Collision collision)
        {
            foreach (var consumer in _collisionConsumers)
            {
                consumer.HandleCollisionExit(gameObject, collision);
            }
        }

        void OnTriggerEnter(Collider otherCollider)
        {
            foreach (var consumer in _triggerConsumers)
            {
                consumer.HandleTriggerEnter(gameObject, otherCollider);
            }
        }

        /// <summary>
        /// Unity calls this on each physics step while the other collider stays inside the trigger,
        /// so these consumers run repeatedly.
        /// </summary>
        void OnTriggerStay(Collider otherCollider)
        {
            foreach (var consumer in _triggerConsumers)
            {
                consumer.HandleTriggerStay(gameObject, otherCollider);
            }
        }

        void OnTriggerExit(Collider otherCollider)
        {
            foreach (var consumer in _triggerConsumers)
            {
                consumer.HandleTriggerExit(gameObject, otherCollider);
            }
        }
    }
