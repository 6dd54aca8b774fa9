/*
 * Acts as the context of a standalone predicate built with CreatePredicate and relays that
 * predicate's boolean value. When an is-operator is set, the builder subscribes to the operator's
 * observable manager. Each value the operator reports is pushed through the builder's own
 * ObservableManager, so subscribers of the builder see the same sequence of values. The name comes
 * from SetName and also serves as the flow name.
 */
using System;
using Talletra.Extend;

namespace Talletra.Flows.Extend
{
    public class ObservablePredicateBuilder<TSubject> : IObservable<bool>, IExposeContext<ICreatePredicateKeyword>, IExposeFlowBuilder, ICreatePredicateKeyword, IExpectPredicateBaseOperator<ICreatePredicateKeyword, TSubject>, IExposeSubject<TSubject>, IObserver<bool>
    where TSubject : IFlowSubject
    {

        private TSubject _subject;
        private ObservableManager<bool> _observableManager;
        private IFlowBuilder _flowBuilder;
        private string _name;
        
        public ObservablePredicateBuilder(IFlowBuilder flowBuilder, TSubject predicateSubject)
        {
            _flowBuilder = flowBuilder;
            _observableManager = new ObservableManager<bool>(this);
            _subject = predicateSubject;
        }
        
        void IExpectPredicateBaseOperator<ICreatePredicateKeyword, TSubject>.SetPredicateBaseOperator(IPredicateBaseOperator isOperator)
        {
            // Only the subscription happens here; the operator is not stored, so the builder is
            // linked to it only through this observer registration.
            isOperator.GetObservableManager().Subscribe(this);
        }

        TSubject IExposeSubject<TSubject>.GetSubject()
        {
            return _subject;
        }

        ICreatePredicateKeyword IExposeContext<ICreatePredicateKeyword>.GetContext()
        {
            // The builder is its own context, so calling Is or Isnt on it produces operators whose
            // context is this builder.
            return this;
        }

        void IObserver<bool>.ProcessObservedValueChange(IObservable<bool> observable, bool newValue)
        {
            _observableManager.UpdateValue(newValue);
        }

        IObservableManager<bool> IObservable<bool>.GetObservableManager()
        {
            return _observableManager;
        }

        IBaseObservableManager IBaseObservable.GetBaseObservableManager()
        {
            return _observableManager;
        }

        IFlowBuilder IExposeFlowBuilder.GetFlowBuilder()
        {
            return _flowBuilder;
        }

        void IFlowBaseKeyword.SetForTheFirstTimeSinceOperator(IForTheFirstTimeSinceOperator_ForBaseOperator forTheFirstTimeSinceOperator)
        {
            // A first-time-since restriction does not apply to a standalone predicate, and the
            // call throws NotSupportedException.
            throw new NotSupportedException();
        }

        string INamedObject.GetName()
        {
            return _name;
        }

        void ICreatePredicateKeyword.SetName(string name)
        {
            _name = name;
        }

        string IFlowBaseKeyword.GetFlowName()
        {
            return ((INamedObject)this).GetName();
        }

    }

}
