/*
 * Sends log messages and section open and close markers to the Unity console through Debug.Log. It
 * uses the same FlatLogRepositoriesHelper formatting as the text file log, so both outputs read
 * alike.
 */
using UnityEngine;


namespace Talletra.Logging
{
    public class UnityConsoleLogRepository : ILogRepository
    {
        private FlatLogRepositoriesHelper _flatLogHelper;

        public UnityConsoleLogRepository()
        {
            _flatLogHelper = new FlatLogRepositoriesHelper();
        }

        void ILogRepository.OpenSection(LogSection section)
        {
            Debug.Log(_flatLogHelper.FormatStartSectionMessage(section));
        }

        void ILogRepository.CloseSection(LogSection section)
        {
            Debug.Log(_flatLogHelper.FormatClosedSectionMessage(section));
        }

        void ILogRepository.AddLog(Log log)
        {
            Debug.Log(_flatLogHelper.FormatInfoMessage(log));
        }
    }

}
