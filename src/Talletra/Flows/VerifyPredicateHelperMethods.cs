/*
 * Predicate checks where a missing predicate counts as passing: a null delegate yields true,
 * otherwise the predicate's own result, with an optional single argument forwarded.
 */
using System;

namespace Talletra.Flows
{
    public class VerifyPredicateHelperMethods
    {
        public static bool VerifyPredicateIfExists(Func<bool> noArgsPredicate)
        {
            if (noArgsPredicate == null)
                return true;
            return noArgsPredicate();
        }

        public static bool VerifyPredicateIfExists<TPredicateArg>(Func<TPredicateArg,bool> noArgsPredicate,TPredicateArg predicateArgument)
        {
            if (noArgsPredicate == null)
                return true;
            return noArgsPredicate(predicateArgument);
        }
    }
}
