/*
 * Relays Unity's Start, FixedUpdate, Update, OnGUI, OnApplicationPause and OnApplicationQuit
 * messages to plain objects subscribed to each event, calling each list in order. Every subscribe
 * and unsubscribe goes through addSafeCollectionModifyingAction. Outside a dispatch the change
 * runs at once; while a dispatch loop is running it is queued and replayed when the loop ends, so
 * consumers can add or remove themselves or others from inside a callback. AutoSubscribe and
 * UnSubscribe test each event interface separately, so one object can join several events in one
 * call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Talletra;


    public class MonoBehaviourEventDispatcher : MonoBehaviour, IMonoBehaviourEventDispatcher
    {
        /// <summary>
        /// Maps each subscribed consumer to its runtime type name. The indexer write on subscribe
        /// overwrites rather than throws, so repeat subscriptions keep one entry.
        /// </summary>
        private Dictionary<IMonoBehaviourEventConsumer, string> _consumerTypeNames = new Dictionary<IMonoBehaviourEventConsumer, string>();
        private List<IStartConsumer> _startConsumersList;
        private List<IFixedUpdateConsumer> _fixedUpdateConsumersList;
        private List<IUpdateConsumer> _updateConsumersList;
        private List<IOnGUIConsumer> _onGuiConsumersList;
        private List<IOnApplicationPauseConsumer> _onAppPauseConsumersList;
        private List<IOnApplicationQuitConsumer> _onAppQuitConsumersList;
        /// <summary>
        /// Holds subscription changes requested during a dispatch, in request order. They run right
        /// after the loop, so the list being enumerated is never changed mid-foreach, which
        /// List&lt;T&gt; rejects with an exception.
        /// </summary>
        private List<Action> _collectionActionsToExecuteWhenLeavesCurrentEvent = new List<Action>();
        /// <summary>
        /// True only between the start and end of a dispatch loop. It decides whether a
        /// subscription change runs now or is queued.
        /// </summary>
        private bool _isCurrentlyInEvent;

        /// <summary>
        /// Creates every event list up front, so subscriptions made before the first Unity message
        /// find them ready.
        /// </summary>
        public MonoBehaviourEventDispatcher()
        {
            _startConsumersList = new List<IStartConsumer>();
            _fixedUpdateConsumersList = new List<IFixedUpdateConsumer>();
            _updateConsumersList = new List<IUpdateConsumer>();
            _onGuiConsumersList = new List<IOnGUIConsumer>();
            _onAppPauseConsumersList = new List<IOnApplicationPauseConsumer>();
            _onAppQuitConsumersList = new List<IOnApplicationQuitConsumer>();
        }

        /// <summary>
        /// Each interface is tested on its own rather than as else-if. A consumer implementing both
        /// IUpdateConsumer and IFixedUpdateConsumer joins both lists, each time at the default end
        /// position.
        /// </summary>
        public void AutoSubscribe(IMonoBehaviourEventConsumer consumer)
        {
            if (consumer is IStartConsumer)
            {
                this.SubscribeStart((IStartConsumer)consumer);
            }
            if (consumer is IUpdateConsumer)
            {
                this.SubscribeUpdate((IUpdateConsumer)consumer);
            }
            if (consumer is IFixedUpdateConsumer)
            {
                this.SubscribeFixedUpdate((IFixedUpdateConsumer)consumer);
            }
            if (consumer is IOnGUIConsumer)
            {
                this.SubscribeOnGUI((IOnGUIConsumer)consumer);
            }
            if (consumer is IOnApplicationPauseConsumer)
            {
                this.SubscribeOnApplicationPause((IOnApplicationPauseConsumer)consumer);
            }
            if (consumer is IOnApplicationQuitConsumer)
            {
                this.SubscribeOnApplicationQuit((IOnApplicationQuitConsumer)consumer);
            }
        }

        /// <summary>
        /// Runs queued changes in the order they were requested, so a subscribe followed by an
        /// unsubscribe of the same consumer in one callback leaves it unsubscribed.
        /// </summary>
        private void executePendingCollectionActions()
        {
            foreach (var task in _collectionActionsToExecuteWhenLeavesCurrentEvent)
            {
                task();
            }
            _collectionActionsToExecuteWhenLeavesCurrentEvent.Clear();
        }

        public void UnSubscribe(IMonoBehaviourEventConsumer consumer)
        {
            if (consumer is IStartConsumer)
            {
                this.UnSubscribeStart((IStartConsumer)consumer);
            }
            if (consumer is IUpdateConsumer)
            {
                this.UnSubscribeUpdate((IUpdateConsumer)consumer);
            }
            if (consumer is IFixedUpdateConsumer)
            {
                this.UnSubscribeFixedUpdate((IFixedUpdateConsumer)consumer);
            }
            if (consumer is IOnGUIConsumer)
            {
                this.UnSubscribeOnGUI((IOnGUIConsumer)consumer);
            }
            if (consumer is IOnApplicationPauseConsumer)
            {
                this.UnSubscribeOnApplicationPause((IOnApplicationPauseConsumer)consumer);
            }
            if (consumer is IOnApplicationQuitConsumer)
            {
                this.UnSubscribeOnApplicationQuit((IOnApplicationQuitConsumer)consumer);
            }
        }

        /// <summary>
        /// Example: consumer A calls UnSubscribeUpdate(A) inside its own Update. The flag is true,
        /// so the removal is queued and the loop finishes over the unchanged list. A is then gone
        /// before the next frame's Update.
        /// </summary>
        private void addSafeCollectionModifyingAction(Action task)
        {
            if (_isCurrentlyInEvent == false)
            {
                task();
            }
            else
            {
                _collectionActionsToExecuteWhenLeavesCurrentEvent.Add(task);
            }
        }

        public void UnSubscribeStart(IStartConsumer consumer)
        {
            this.addSafeCollectionModifyingAction(() => { _startConsumersList.Remove(consumer); });
        }

        public void UnSubscribeFixedUpdate(IFixedUpdateConsumer consumer, bool insertAtFirstPosition = false)
        {
            this.addSafeCollectionModifyingAction(() => { _fixedUpdateConsumersList.Remove(consumer); });
            this.addSafeCollectionModifyingAction(() => { _consumerTypeNames.Remove(consumer); });
        }

        public void UnSubscribeUpdate(IUpdateConsumer consumer)
        {
            this.addSafeCollectionModifyingAction(() => { _updateConsumersList.Remove(consumer); });
            this.addSafeCollectionModifyingAction(() => { _consumerTypeNames.Remove(consumer); });
        }

        public void UnSubscribeOnGUI(IOnGUIConsumer consumer)
        {
            this.addSafeCollectionModifyingAction(() => { _onGuiConsumersList.Remove(consumer); });
            this.addSafeCollectionModifyingAction(() => { _consumerTypeNames.Remove(consumer); });
        }

        public void UnSubscribeOnApplicationPause(IOnApplicationPauseConsumer consumer)
        {
            this.addSafeCollectionModifyingAction(() => { _onAppPauseConsumersList.Remove(consumer); });
            this.addSafeCollectionModifyingAction(() => { _consumerTypeNames.Remove(consumer); });
        }

        public void UnSubscribeOnApplicationQuit(IOnApplicationQuitConsumer consumer)
        {
            this.addSafeCollectionModifyingAction(() => { _onAppQuitConsumersList.Remove(consumer); });
            this.addSafeCollectionModifyingAction(() => { _consumerTypeNames.Remove(consumer); });
        }

        public void SubscribeStart(IStartConsumer consumer)
        {
            this.addSafeCollectionModifyingAction(() => { _startConsumersList.Add(consumer); });
        }

        /// <summary>
        /// With insertAtFirstPosition the consumer goes to index 0 and runs before those already
        /// subscribed, and a later front insert goes ahead of it. Otherwise it runs after all
        /// existing consumers.
        /// </summary>
        public void SubscribeUpdate(IUpdateConsumer consumer, bool insertAtFirstPosition = false)
        {
            if (insertAtFirstPosition)
            {
                this.addSafeCollectionModifyingAction(() => { _updateConsumersList.Insert(0, consumer); });
            }
            else
            {
                this.addSafeCollectionModifyingAction(() => { _updateConsumersList.Add(consumer); });
            }
            // Queued behind the list change, so after replay both the list and the name map
            // reflect the subscription.
            this.addSafeCollectionModifyingAction(() => { _consumerTypeNames[consumer] = consumer.GetType().Name; });
        }

        public void SubscribeOnGUI(IOnGUIConsumer consumer)
        {
            this.addSafeCollectionModifyingAction(() => { _onGuiConsumersList.Add(consumer); });
            this.addSafeCollectionModifyingAction(() => { _consumerTypeNames[consumer] = consumer.GetType().Name; });
        }

        public void SubscribeFixedUpdate(IFixedUpdateConsumer consumer, bool insertAtFirstPosition = false)
        {
            if (insertAtFirstPosition)
            {
                this.addSafeCollectionModifyingAction(() => { _fixedUpdateConsumersList.Insert(0, consumer); });
            }
            else
            {
                this.addSafeCollectionModifyingAction(() => { _fixedUpdateConsumersList.Add(consumer); });
            }
            this.addSafeCollectionModifyingAction(() => { _consumerTypeNames[consumer] = consumer.GetType().Name; });
        }

        public void SubscribeOnApplicationPause(IOnApplicationPauseConsumer consumer, bool insertAtFirstPosition = false)
        {
            if (insertAtFirstPosition)
            {
                this.addSafeCollectionModifyingAction(() => { _onAppPauseConsumersList.Insert(0, consumer); });
            }
            else
            {
                this.addSafeCollectionModifyingAction(() => { _onAppPauseConsumersList.Add(consumer); });
            }
            this.addSafeCollectionModifyingAction(() => { _consumerTypeNames[consumer] = consumer.GetType().Name; });
        }

        public void SubscribeOnApplicationQuit(IOnApplicationQuitConsumer consumer, bool insertAtFirstPosition = false)
        {
            if (insertAtFirstPosition)
            {
                this.addSafeCollectionModifyingAction(() => { _onAppQuitConsumersList.Insert(0, consumer); });
            }
            else
            {
                this.addSafeCollectionModifyingAction(() => { _onAppQuitConsumersList.Add(consumer); });
            }
            this.addSafeCollectionModifyingAction(() => { _consumerTypeNames[consumer] = consumer.GetType().Name; });
        }

        /// <summary>
        /// Unity sends Start to a component only once, so a consumer subscribed to Start after that
        /// has happened is never called.
        /// </summary>
        void Start()
        {
            // Raised before the loop so that any subscription change made by a consumer during the
            // loop is queued instead of altering the list being enumerated.
            _isCurrentlyInEvent = true;
            foreach (var consumer in _startConsumersList)
            {
                consumer.Start();
            }
            // Cleared before the queue is replayed, so queued tasks modify their lists directly
            // instead of queueing themselves again.
            _isCurrentlyInEvent = false;
            this.executePendingCollectionActions();
        }

        /// <summary>
        /// Unity may call FixedUpdate zero or several times per frame depending on the physics
        /// step. Each call runs the full list and then drains the queue.
        /// </summary>
        void FixedUpdate()
        {
            _isCurrentlyInEvent = true;
            foreach (var consumer in _fixedUpdateConsumersList)
            {
                consumer.FixedUpdate();
            }
            _isCurrentlyInEvent = false;
            executePendingCollectionActions();
        }

        /// <summary>
        /// A consumer subscribed during this loop is first called on the next Update, after the
        /// queue has added it.
        /// </summary>
        void Update()
        {
            _isCurrentlyInEvent = true;
            foreach (var consumer in _updateConsumersList)
            {
                consumer.Update();
            }
            _isCurrentlyInEvent = false;
            executePendingCollectionActions();
        }

        /// <summary>
        /// Unity can call OnGUI several times per frame, once per GUI event, so these consumers
        /// must tolerate repeated calls.
        /// </summary>
        void OnGUI()
        {
            _isCurrentlyInEvent = true;
            foreach (var consumer in _onGuiConsumersList)
            {
                consumer.OnGUI();
            }
            _isCurrentlyInEvent = false;
            executePendingCollectionActions();
        }

        /// <summary>
        /// pauseStatus is passed through unchanged: true when the application pauses, false when it
        /// resumes.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            _isCurrentlyInEvent = true;
            foreach (var consumer in _onAppPauseConsumersList)
            {
                consumer.OnApplicationPause(pauseStatus);
            }
            _isCurrentlyInEvent = false;
            executePendingCollectionActions();
        }

        void OnApplicationQuit()
        {
            _isCurrentlyInEvent = true;
            foreach (var consumer in _onAppQuitConsumersList)
            {
                consumer.OnApplicationQuit();
            }
            _isCurrentlyInEvent = false;
            executePendingCollectionActions();
        }

    }
