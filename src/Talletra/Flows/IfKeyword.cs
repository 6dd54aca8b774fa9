/*
 * Implements the If keyword that starts a flow. It gathers one or more is-operators into an
 * AndExpression, listens to that expression, and on a true value runs the output actions attached
 * to the flow. Each flow gets its name from the builder at construction. Actions are added through
 * AddOutputFiniteAction, which first checks that every registered is-operator already has its
 * predicate. On a true notification the flow runs only if flow execution is enabled and any
 * first-time-since operator allows it; it may log which trigger caused the run before handing a
 * new execution controller to the executor.
 */
using System;
using System.Collections.Generic;
using Talletra.Extend;

namespace Talletra.Flows
{
    public static class IfKeywordExtension
    {
        public static IExpectPredicateBaseOperator<IIFKeyword, TSubject> If<TSubject>(this IFlowBuilder flow, TSubject subject)
            where TSubject : IFlowSubject
        {
            return new IfKeywordOperator<TSubject>(flow, subject);
        }
    }

    internal class IfKeywordOperator<TSubject> : IExposeContext<IIFKeyword>, IAcceptOutputFiniteActionManager, IExposeFlowBuilder, IFlowBaseKeyword, IIFKeyword, IObserver<bool>, IExpectPredicateBaseOperator<IIFKeyword, TSubject>
    where TSubject : IFlowSubject
    {
        private TSubject _subject;
        private IFlowBuilder _flowBuilder;
        private List<IPredicateBaseOperator> _isOperators;
        private AndExpression _expression;
        private string _flowName;
        private OutputActionsExecutor _outputActionsExecutor;
        private IForTheFirstTimeSinceOperator_ForBaseOperator _forTheFirstTimeSinceOperator;

        public IfKeywordOperator(IFlowBuilder flowBuilder, TSubject subject)
        {
            _outputActionsExecutor = new OutputActionsExecutor(flowBuilder);
            _flowBuilder = flowBuilder;
            _subject = subject;
            _isOperators = new List<IPredicateBaseOperator>();
            _expression = new AndExpression();
            _flowName = flowBuilder.GetNextFlowName();
            // Because of this subscription, value changes published by the expression reach
            // ProcessObservedValueChange.
            _expression.GetObservableManager().Subscribe(this);            
        }

        TSubject IExposeSubject<TSubject>.GetSubject()
        {
            return _subject;
        }

        void IAcceptOutputFiniteActionManager.AddOutputFiniteAction(IFiniteAction action)
        {
            // Adding an action is the point at which the predicate chain must be complete: an
            // is-operator whose SetPredicate was never called makes this throw, and no action is
            // added.
            foreach (var isOperator in _isOperators)
            {
                if (isOperator.HasReceivedExpectedPredicate() == false)
                {
                    throw new Exception(string.Format("A predicate was created without calling SetPredicate(). This is for extenders: if you create a new kind of {0}, you must pass it to the instance of {1} using its SetPredicate() method.", typeof(IPredicate).Name, typeof(IExpectPredicateFor<IIFKeyword, TSubject>).Name));
                }
            }
            _outputActionsExecutor.AddOutputAction(action);
        }

        void IObserver<bool>.ProcessObservedValueChange(IObservable<bool> observable, bool newValue)
        {
            // False values do nothing; only true triggers the flow.
            if (newValue)
            {
                if (!_flowBuilder.Config.FlowExecution.EnabledWithAncestors)
                {
                    return;
                }
                if (_forTheFirstTimeSinceOperator != null)
                {
                    // Asking the operator also records this run, so the call comes after the
                    // enabled check; because of that order, a disabled flow does not use up the
                    // first run after an event.
                    if (!_forTheFirstTimeSinceOperator.RegisterBaseOperatorExecution())
                    {
                        return;
                    }
                }
                var logger = _flowBuilder.Config.Logger;
                if (_flowBuilder.Config.FlowTriggersLog.EnabledWithAncestors)
                {
                    if (!string.IsNullOrEmpty(_flowName))
                    {
                        // The text is the trigger's name, followed by the first-time-since text if
                        // present, then '=(triggers)=>' and the flow name.
                        logger.Info(() =>
                        {
                            var triggersText = observable.GetName();
                            if (_forTheFirstTimeSinceOperator != null)
                            {
                                triggersText = triggersText + " " + _forTheFirstTimeSinceOperator.GetName();
                            }
                            return string.Format("{0} =(triggers)=> {1}", triggersText, _flowName);
                        });
                    }
                }
                _outputActionsExecutor.Trigger(new FlowBaseExecutionController(_flowBuilder, _flowName));
            }
        }

        IFlowBuilder IExposeFlowBuilder.GetFlowBuilder()
        {
            return _flowBuilder;
        }

        void IExpectPredicateBaseOperator<IIFKeyword, TSubject>.SetPredicateBaseOperator(IPredicateBaseOperator isOperator)
        {
            addIsOperator(isOperator);
        }

        void IIFKeyword.AddAndIsOperator(IPredicateBaseOperator isOperator)
        {
            addIsOperator(isOperator);
        }

        IIFKeyword IExposeContext<IIFKeyword>.GetContext()
        {
            return this;
        }

        void IFlowBaseKeyword.SetForTheFirstTimeSinceOperator(IForTheFirstTimeSinceOperator_ForBaseOperator forTheFirstTimeSinceOperator)
        {
            _forTheFirstTimeSinceOperator = forTheFirstTimeSinceOperator;
        }

        string IFlowBaseKeyword.GetFlowName()
        {
            return _flowName;
        }

        private void addIsOperator(IPredicateBaseOperator isOperator)
        {
            // The operator goes both into the list checked by AddOutputFiniteAction and into the
            // expression that drives triggering.
            _isOperators.Add(isOperator);
            _expression.AddExpressionComponent(isOperator);
        }

    }
}
