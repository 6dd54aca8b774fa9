/*
 * Builds a named predicate from a separately built sub-predicate and plugs it into a predicate
 * step that is waiting for one. The constructor names the sub-predicate's create-predicate context
 * and passes that context to the expector's SetPredicate. It then keeps the sub-predicate, so that
 * the sub-predicate's observable manager serves as this predicate's own. Subject and context are
 * read back from the expector, and the name is the one given at construction.
 */
using System;
using Talletra.Extend;

namespace Talletra.Flows.Extend
{
    internal class CompoundPredicate<TContext, TSubject, TSubPredicateSubject> : IObservable<bool>, IExposeContext<TContext>, IExposeSubject<TSubject>, IPredicate, IFluentInterface, ISubjectPredicateInFlow<TContext, TSubject>
    where TContext : IFlowBaseKeyword
    where TSubject : IFlowSubject
    where TSubPredicateSubject : IFlowSubject
    {
        private IObservable<bool> _subPredicate;
        private IExpectPredicateFor<TContext, TSubject> _predicateExpector;
        private string _name;                
        
        public CompoundPredicate(IExpectPredicateFor<TContext, TSubject> predicateExpector, ISubjectPredicateInFlow<ICreatePredicateKeyword, TSubPredicateSubject> subPredicate, string name)
        {
            _predicateExpector = predicateExpector;
            var createPredicateContext = subPredicate.GetContext();
            // The name matters because the expector may read the predicate's name later;
            // HasBeenOperator, for example, builds its text from _predicate.GetName(), which on
            // this context returns the name set here.
            createPredicateContext.SetName(name);
            _predicateExpector.SetPredicate(createPredicateContext);

            _subPredicate = subPredicate;            
            _name = name;

        }

        IObservableManager<bool> IObservable<bool>.GetObservableManager()
        {
            // Both observable accessors return the sub-predicate's manager, so observers that
            // subscribe to this compound predicate are notified by the sub-predicate's value
            // changes.
            return _subPredicate.GetObservableManager();
        }

        IBaseObservableManager IBaseObservable.GetBaseObservableManager()
        {
            return _subPredicate.GetObservableManager();
        }

        TSubject IExposeSubject<TSubject>.GetSubject()
        {
            return _predicateExpector.GetSubject();
        }

        TContext IExposeContext<TContext>.GetContext()
        {
            return _predicateExpector.GetContext();
        }

        string INamedObject.GetName()
        {
            return _name;
        }

    }

    public static class CreateCoumpoundPredicateExtension
    {
        public static ISubjectPredicateInFlow<TContext, TPredicateSubject> CreateCompoundPredicate<TContext, TPredicateSubject, TSubPredicateSubject>(this IFlowBuilder flowBuilder, IExpectPredicateFor<TContext, TPredicateSubject> predicateExpector, ISubjectPredicateInFlow<ICreatePredicateKeyword, TSubPredicateSubject> subPredicate, string name)
            where TContext : IFlowBaseKeyword
            where TPredicateSubject : IFlowSubject
            where TSubPredicateSubject : IFlowSubject
        {
            return new CompoundPredicate<TContext, TPredicateSubject, TSubPredicateSubject>(predicateExpector, subPredicate, name);
        }
    }



}
