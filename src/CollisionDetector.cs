/*
 * Hooks a consumer onto a GameObject's collision or trigger events by finding the forwarding
 * component on that object, adding it on first use, and registering the consumer with it. Several
 * consumers on one object thus share one forwarder.
 */
using UnityEngine;
using Talletra;



    public class CollisionDetector : ICollisionDetector
    {
        public CollisionDetector()
        {

        }

        public void DetectCollisionsFor(GameObject baseObject, ICollisionConsumer consumer)
        {
            var script = getAttachedMonoBehaviourScript(baseObject);
            script.RegisterCollisionConsumer(consumer);
        }

        public void DetectTriggerCollisionsFor(GameObject baseObject, ITriggerConsumer consumer)
        {
            var script = getAttachedMonoBehaviourScript(baseObject);
            script.RegisterTriggerConsumer(consumer);
        }

        private static CollisionDetectionMonoBehaviourScript getAttachedMonoBehaviourScript(GameObject baseObject)
        {
            // Reusing an existing forwarder keeps one per object, so each event reaches every
            // consumer once rather than once per added component.
            var forwarder = baseObject.GetComponent<CollisionDetectionMonoBehaviourScript>();
            if (forwarder == null)
            {
                forwarder = baseObject.AddComponent<CollisionDetectionMonoBehaviourScript>();
            }
            return forwarder;
        }
    }
