/*
 * And after an If predicate adds another condition to the same If keyword. It returns an
 * IfAndKeywordOperator that keeps the earlier predicate step and a subject, which is either the
 * earlier subject or a new one passed as an argument. When the next is-operator is set on it, that
 * operator is passed to the If keyword's AddAndIsOperator, so every condition ends up in one
 * keyword. The context it exposes is that same If keyword.
 */
using Talletra.Extend;

namespace Talletra.Flows
{
    public static class IfAndKeywordExtensions
    {
        public static IExpectPredicateBaseOperator<IIFKeyword, TKeywordAttributeSubject> And<TKeywordAttributeSubject>(this ISubjectPredicateInFlow<IIFKeyword, TKeywordAttributeSubject> subjectPredicateInFlow)
        where TKeywordAttributeSubject : IFlowSubject
        {
            // Without an argument, the new condition keeps the subject of the previous predicate.
            return new IfAndKeywordOperator<IIFKeyword, TKeywordAttributeSubject, TKeywordAttributeSubject>(subjectPredicateInFlow, subjectPredicateInFlow.GetSubject());
        }

        public static IExpectPredicateBaseOperator<IIFKeyword, TNewPredicateSubject> And<TKeywordAttributeSubject, TNewPredicateSubject>(this ISubjectPredicateInFlow<IIFKeyword, TKeywordAttributeSubject> subjectPredicateInFlow, TNewPredicateSubject newPredicateSubject)
        where TKeywordAttributeSubject : IFlowSubject
        where TNewPredicateSubject : IFlowSubject
        {
            return new IfAndKeywordOperator<IIFKeyword, TKeywordAttributeSubject, TNewPredicateSubject>(subjectPredicateInFlow, newPredicateSubject);
        }


    }

    public class IfAndKeywordOperator<TIfKeyword, TPreviousAttributeSubject, TAndPredicateSubject> : IExpectPredicateBaseOperator<TIfKeyword, TAndPredicateSubject>
    where TIfKeyword : IIFKeyword
    where TPreviousAttributeSubject : IFlowSubject
    where TAndPredicateSubject : IFlowSubject
    {

        private ISubjectPredicateInFlow<TIfKeyword, TPreviousAttributeSubject> _subjectPredicateInFlow;
        private TAndPredicateSubject _newPredicateSubject;

        public IfAndKeywordOperator(ISubjectPredicateInFlow<TIfKeyword, TPreviousAttributeSubject> subjectPredicateInFlow, TAndPredicateSubject newPredicateSubject)
        {
            _subjectPredicateInFlow = subjectPredicateInFlow;
            _newPredicateSubject = newPredicateSubject;
        }

        void IExpectPredicateBaseOperator<TIfKeyword, TAndPredicateSubject>.SetPredicateBaseOperator(IPredicateBaseOperator isOperator)
        {
            // The operator is not kept here; the If keyword takes it and adds it to its list and
            // expression alongside the earlier conditions.
            _subjectPredicateInFlow.GetContext().AddAndIsOperator(isOperator);
        }

        TAndPredicateSubject IExposeSubject<TAndPredicateSubject>.GetSubject()
        {
            return _newPredicateSubject;
        }

        TIfKeyword IExposeContext<TIfKeyword>.GetContext()
        {
            return _subjectPredicateInFlow.GetContext();
        }

    }
}
