/*
 * Provides the finite actions a flow can run. Move, Rotate and Scale build action objects for
 * game-object subjects from the expector. WaitFor returns a TimeUnitConnector, so the caller must
 * still pick Milliseconds, Seconds or Minutes. That call sets the wait action's multiplier and
 * returns the action. WaitUntil builds an action around a delegate that the wait depends on.
 */
using Talletra.Extend;
using System;
using UnityEngine;

namespace Talletra.Flows
{
	public static class GameObjectActionExtensions
	{
		/// <summary>
		/// Only available when the subject is a game-object subject, enforced by the generic
		/// constraint.
		/// </summary>
		public static IGameObjectMoveAction<TContext, TGameObjectSubject> Move
				<TContext, TGameObjectSubject>(
				this IExpectFiniteActionFor<TContext, TGameObjectSubject> finiteActionExpector)
				where TGameObjectSubject : IGameObjectSubject
				where TContext : IFlowBaseKeyword
		{
			return new GameObjectMoveAction<TContext, TGameObjectSubject>(finiteActionExpector);
		}
		public static IGameObjectRotateAction<TContext, TGameObjectSubject> Rotate
				<TContext, TGameObjectSubject>(
				this IExpectFiniteActionFor<TContext, TGameObjectSubject> finiteActionExpector)
				where TGameObjectSubject : IGameObjectSubject
				where TContext : IFlowBaseKeyword
		{
			return new GameObjectRotateAction<TContext, TGameObjectSubject>(finiteActionExpector);
		}
		public static IGameObjectScaleAction<TContext, TGameObjectSubject> Scale
				<TContext, TGameObjectSubject>(
				this IExpectFiniteActionFor<TContext, TGameObjectSubject> finiteActionExpector)
				where TGameObjectSubject : IGameObjectSubject
				where TContext : IFlowBaseKeyword
		{
			return new GameObjectScaleAction<TContext, TGameObjectSubject>(finiteActionExpector);
		}

		/// <summary>
		/// The number stays unit-less until the unit call. For example, WaitFor(2).Seconds() leaves
		/// 2 stored in the wait action and passes it a multiplier of 1000.
		/// </summary>
		public static ITimeUnitConnector<IWaitForAction<TContext, TSubject>> WaitFor
				<TContext, TSubject>(
				this IExpectFiniteActionFor<TContext, TSubject> finiteActionExpector,
				float timeToWaitWithoutUnit)
				where TSubject : IFlowSubject
				where TContext: IFlowBaseKeyword
		{
			return new TimeUnitConnector<IWaitForAction<TContext, TSubject>>(new WaitForAction<TContext, TSubject>(finiteActionExpector, timeToWaitWithoutUnit));
		}

		/// <summary>
		/// Takes a delegate rather than an observable, so the condition is whatever the delegate
		/// returns each time the action reads it.
		/// </summary>
		public static IWaitUntilWaitUntilDelegateTrueAction<TContext, TSubject> WaitUntil
				<TContext, TSubject>(
				this IExpectFiniteActionFor<TContext, TSubject> finiteActionExpector,
				Func<bool> predicateToWaitFor)
				where TSubject : IFlowSubject
				where TContext: IFlowBaseKeyword
		{
			return new WaitUntilDelegateTrueAction<TContext, TSubject>(finiteActionExpector, predicateToWaitFor);
		}
	}
}
