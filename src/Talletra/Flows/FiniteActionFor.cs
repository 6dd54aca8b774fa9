using System.Collections.Generic;

namespace Talletra.Flows
{
    /// <summary>
    /// Base of the flow actions: keeps the context and subject, registers itself on the flow, and
    /// keeps one manager per builder.
    /// </summary>
    public abstract class FiniteActionFor<TContext, TSubject> : IFiniteActionFor<TContext, TSubject>
        where TContext : IFlowBaseKeyword
        where TSubject : IFlowSubject
    {
        private TContext _context;
        private TSubject _subject;
        private Dictionary<IFlowBuilder, IFiniteActionManager> _actionManagers = new Dictionary<IFlowBuilder, IFiniteActionManager>();

        /// <summary>
        /// Takes context and subject from the expector (the Do step) and registers through it.
        /// </summary>
        protected FiniteActionFor(IExpectFiniteActionFor<TContext, TSubject> finiteActionExpector)
        {
            _context = finiteActionExpector.GetContext();
            _subject = finiteActionExpector.GetSubject();
            ((IAcceptFiniteActionFor<TContext, TSubject>)finiteActionExpector).SetFiniteAction(this);
        }

        /// <summary>
        /// Registers directly on the context, which must accept output actions.
        /// </summary>
        protected FiniteActionFor(TContext context, TSubject subject)
        {
            _context = context;
            _subject = subject;
            ((IAcceptOutputFiniteActionManager)context).AddOutputFiniteAction(this);
        }

        protected TContext getContext()
        {
            return _context;
        }

        /// <summary>The managers made so far, one per flow builder.</summary>
        protected IEnumerable<IFiniteActionManager> getActionManagers()
        {
            return _actionManagers.Values;
        }

        protected TSubject getSubject()
        {
            return _subject;
        }

        public abstract string GetName();

        protected abstract IFiniteActionManager instantiateActionManager(IFlowBuilder flowBuilder);

        public IFiniteActionManager GetActionManager(IFlowBuilder flowBuilder)
        {
            IFiniteActionManager manager;
            if (!_actionManagers.TryGetValue(flowBuilder, out manager))
            {
                manager = instantiateActionManager(flowBuilder);
                _actionManagers.Add(flowBuilder, manager);
            }
            return manager;
        }

        TContext IExposeContext<TContext>.GetContext()
        {
            return _context;
        }

        TSubject IExposeSubject<TSubject>.GetSubject()
        {
            return _subject;
        }
    }
}
