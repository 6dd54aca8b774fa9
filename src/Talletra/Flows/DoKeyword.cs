/*
 * Do overloads open the action part of a flow after an If condition, a When event, or a Then/And
 * keyword, and each one returns a DoOperatorOnFiniteAction that carries a context and a subject.
 * The overloads without an argument reuse a subject that already exists, while those taking
 * actionSubject switch the action to that new subject. When an action is later set on the
 * operator, it is handed to the context's AddOutputFiniteAction, so the context decides how the
 * action is run. ThenAndKeywordOperator serves as the context for chained actions and forwards
 * each such action to the manager it was built with.
 */
using System;
using Talletra.Extend;

namespace Talletra.Flows
{
    public static class DoKeywordExtensions
    {
        public static IExpectFiniteActionFor<IIFKeyword, TSubject> Do<TSubject>(this ISubjectKeywordAttributeInFlow<IIFKeyword, TSubject> subjectPredicate) 
            where TSubject : IFlowSubject
        {
            // The subject comes from the predicate step itself, so the action targets the subject
            // named by the last If predicate.
            return new DoOperatorOnFiniteAction<IIFKeyword, TSubject>(subjectPredicate.GetContext(), subjectPredicate.GetSubject());
        }

        public static IExpectFiniteActionFor<IIFKeyword, TNewSubect> Do<TSubject, TNewSubect>(this ISubjectKeywordAttributeInFlow<IIFKeyword, TSubject> subjectPredicate, TNewSubect actionSubject)
            where TSubject : IFlowSubject
            where TNewSubect : IFlowSubject
        {
            return new DoOperatorOnFiniteAction<IIFKeyword, TNewSubect>(subjectPredicate.GetContext(), actionSubject);
        }

        public static IExpectFiniteActionFor<IWhenKeyword<TWhenKeywordSubject>, TWhenKeywordSubject> Do<TWhenKeywordSubject, TLastSubject>(
            this ISubjectKeywordAttributeInFlow<IWhenKeyword<TWhenKeywordSubject>, TLastSubject> subjectEvent)
            where TWhenKeywordSubject : IFlowSubject
            where TLastSubject : IFlowSubject
        {
            // The subject is read from the When keyword context, not from subjectEvent, so after
            // an event on another subject the action still targets the When subject; TLastSubject
            // only matches the receiver type.
            return new DoOperatorOnFiniteAction<IWhenKeyword<TWhenKeywordSubject>, TWhenKeywordSubject>(subjectEvent.GetContext(), subjectEvent.GetContext().GetSubject());
        }

        public static IExpectFiniteActionFor<IWhenKeyword<TWhenKeywordSubject>, TNewSubect> Do<TWhenKeywordSubject, TLastSubject, TNewSubect>(
            this ISubjectKeywordAttributeInFlow<IWhenKeyword<TWhenKeywordSubject>, TLastSubject> subjectEvent, TNewSubect actionSubject)
            where TWhenKeywordSubject : IFlowSubject
            where TLastSubject : IFlowSubject
            where TNewSubect : IFlowSubject
        {
            return new DoOperatorOnFiniteAction<IWhenKeyword<TWhenKeywordSubject>, TNewSubect>(subjectEvent.GetContext(), actionSubject);
        }

        public static IExpectFiniteActionFor<IExpectDoKeyword<TSubject>, TSubject> Do<TSubject>(this IExpectDoKeyword<TSubject> thenKeyword)
            where TSubject : IFlowSubject
        {
            // The Then/And keyword is itself the context here, so an action set on this operator
            // goes to ThenAndKeywordOperator.AddOutputFiniteAction and from there to the manager
            // it wraps.
            return new DoOperatorOnFiniteAction<IExpectDoKeyword<TSubject>, TSubject>(thenKeyword, thenKeyword.GetSubject());
        }

        public static IExpectFiniteActionFor<IExpectDoKeyword<TSubject>, TNewSubect> Do<TSubject, TNewSubect>(this IExpectDoKeyword<TSubject> thenKeyword, TNewSubect actionSubject)
            where TSubject : IFlowSubject
            where TNewSubect : IFlowSubject
        {
            return new DoOperatorOnFiniteAction<IExpectDoKeyword<TSubject>, TNewSubect>(thenKeyword, actionSubject);
        }

    }

    /// <summary>
    /// Holds the context and subject between Do and the action keyword; it does not store the
    /// action but passes it straight on to the context.
    /// </summary>
    internal class DoOperatorOnFiniteAction<TContext, TActionSubject> : IExpectFiniteActionFor<TContext, TActionSubject>, IAcceptFiniteActionFor<TContext, TActionSubject>
    where TContext : IFlowBaseKeyword, IAcceptOutputFiniteActionManager
    where TActionSubject : IFlowSubject
    {
        private TActionSubject _subject;
        private TContext _context;

        public DoOperatorOnFiniteAction(TContext context, TActionSubject subject)
        {
            _context = context;
            _subject = subject;
        }

        void IAcceptFiniteActionFor<TContext, TActionSubject>.SetFiniteAction(IFiniteActionFor<TContext, TActionSubject> finiteAction)
        {
            _context.AddOutputFiniteAction(finiteAction);
        }

        TActionSubject IExposeSubject<TActionSubject>.GetSubject()
        {
            return _subject;
        }

        TContext IExposeContext<TContext>.GetContext()
        {
            return _context;
        }
    }

    /// <summary>
    /// Acts as a keyword context after Then or And: it reports the flow builder and subject it was
    /// given and forwards output actions to the wrapped manager.
    /// </summary>
    public class ThenAndKeywordOperator<TSubject> : IAcceptOutputFiniteActionManager, IExposeFlowBuilder, IFlowBaseKeyword, IExpectDoKeyword<TSubject>, IExposeSubject<TSubject>
    where TSubject : IFlowSubject
    {
        private TSubject _subject;
        private IAcceptOutputFiniteActionManager _objectThatAcceptsOutputFiniteActionManager;
        private IFlowBuilder _flowBuilder;

        public ThenAndKeywordOperator(IFlowBuilder flowBuilder, TSubject subject, IAcceptOutputFiniteActionManager objectThatAcceptsOutputFiniteActionManager)
        {
            _flowBuilder = flowBuilder;
            _subject = subject;            
            _objectThatAcceptsOutputFiniteActionManager = objectThatAcceptsOutputFiniteActionManager;
        }

        TSubject IExposeSubject<TSubject>.GetSubject()
        {
            return _subject;
        }

        void IAcceptOutputFiniteActionManager.AddOutputFiniteAction(IFiniteAction finiteAction)
        {
            _objectThatAcceptsOutputFiniteActionManager.AddOutputFiniteAction(finiteAction);
        }

        IFlowBuilder IExposeFlowBuilder.GetFlowBuilder()
        {
            return _flowBuilder;
        }

        void IFlowBaseKeyword.SetForTheFirstTimeSinceOperator(IForTheFirstTimeSinceOperator_ForBaseOperator forTheFirstTimeSinceOperator)
        {
            // A first-time-since restriction cannot be attached to a Then/And continuation, and
            // the call throws NotSupportedException.
            throw new NotSupportedException();
        }

        string IFlowBaseKeyword.GetFlowName()
        {
            return string.Empty;
        }

    }
}
