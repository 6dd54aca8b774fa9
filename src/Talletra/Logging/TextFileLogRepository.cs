/*
 * Writes formatted log lines and section markers to a text file, appending each as its own line
 * with File.AppendAllText. It creates the file's folder on the first write, can delete an existing
 * file at construction, and stops writing once a line cap is reached.
 */
using System;
using System.IO;
using UnityEngine;


namespace Talletra.Logging
{
    public class TextFileLogRepository : ILogRepository
    {
        private FlatLogRepositoriesHelper _flatLogHelper;
        private string _filePath;
        private long _maxLines;
        /// <summary>
        /// Counts only lines written by this instance, not lines already in the file. A message
        /// containing embedded newlines still counts as one.
        /// </summary>
        private int _numberOfLines;
        private bool _alreadyCheckedAndOrCreatedDir = false;

        public TextFileLogRepository(string filePath, bool replaceFile = false, long maxLines = long.MaxValue)
        {
            _flatLogHelper = new FlatLogRepositoriesHelper();
            _filePath = filePath;
            _maxLines = maxLines;
            _numberOfLines = 0;
            // Without replaceFile, new lines are added after whatever the file already holds.
            if (replaceFile && File.Exists(_filePath))
            {
                File.Delete(filePath);
            }
        }

        void ILogRepository.OpenSection(LogSection section)
        {
            this.writeToFile(_flatLogHelper.FormatStartSectionMessage(section));
        }

        void ILogRepository.CloseSection(LogSection section)
        {
            this.writeToFile(_flatLogHelper.FormatClosedSectionMessage(section));
        }

        void ILogRepository.AddLog(Log log)
        {
            this.writeToFile(_flatLogHelper.FormatInfoMessage(log));
        }

        private void writeToFile(string text)
        {
            this.ensureFolderExists();
            // Once the cap is reached, further messages are dropped without notice. With maxLines
            // 2, the third call writes nothing.
            if (_numberOfLines < _maxLines)
            {
                File.AppendAllText(_filePath, text + Environment.NewLine);
                _numberOfLines++;
            }
        }

        private void ensureFolderExists()
        {
            // The folder is checked only on the first write, so a folder removed later is not
            // recreated.
            if (_alreadyCheckedAndOrCreatedDir == false)
            {
                var fileInfo = new FileInfo(_filePath);
                if (fileInfo.Directory.Exists == false)
                {
                    fileInfo.Directory.Create();
                }
                _alreadyCheckedAndOrCreatedDir = true;
            }
        }
    }

}
