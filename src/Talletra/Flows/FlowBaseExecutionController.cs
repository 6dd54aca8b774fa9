/*
 * Opens an asynchronous log section for a named flow when the config enables flow log sections
 * with ancestors, and closes it once execution is reported finished. The section title prefixes
 * the flow name with the context names of the builder and its ancestors.
 */
using Talletra.Logging;

namespace Talletra.Flows
{
    public class FlowBaseExecutionController : IFlowExecutionObserver
    {
        public void ExecutionIsFinished(FlowExecutionController executionController)
        {
            if (_logSection != null) _logSection.Close();
        }

        public LogSection LogSection
        {
            get { return _logSection; }
        }

        public string FlowName
        {
            get { return _flowName; }
        }

        private static int _sectionID = 0;
        private LogSection _logSection;
        private string _flowName;

        public FlowBaseExecutionController(IFlowBuilder flowBuilder, string flowName)
        {
            var logger = flowBuilder.Config.Logger;
            _flowName = flowName;

            if(flowBuilder.Config.FlowLogSections.EnabledWithAncestors)
            {
                // Each step prepends, so the outermost context ends leftmost: contexts "B" then
                // parent "A" turn "Load" into "A > B > Load".
                for(var parentBuilder = flowBuilder;parentBuilder!=null;parentBuilder=parentBuilder.BaseFlowBuilder)
                {
                    if(parentBuilder.ContextName != null)
                    {
                        flowName = parentBuilder.ContextName + " > " + flowName; 
                    }
                }
                if (!string.IsNullOrEmpty(_flowName))
                {
                    // Pre-increment makes the first title end in "| 1"; the counter is static, so
                    // every instance shares it.
                    _logSection = logger.AsyncSection(flowName + " | " + ++_sectionID);
                }
            }
        }
    }
}
