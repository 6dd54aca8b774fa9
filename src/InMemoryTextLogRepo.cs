/*
 * Keeps the app's log in memory as rich text for display. Each section marker or log entry is
 * formatted by the flat-log helper, Error and Warning entries are coloured, and pauses between
 * entries add blank lines. Every addition goes through addLogText, which keeps the first 30
 * additions separately, trims the rolling text from its front once it would pass 32000 characters,
 * and raises LogTextChanged. Readers poll HasNewError and HasNewWarning, which clear themselves
 * when read.
 */
using Talletra.Logging;
using Talletra;
using System.Text;
using System;
using UnityEngine;

public class InMemoryTextLogRepo : MonoBehaviour, ILogRepository
{
    /// <summary>
    /// Character limit of the rolling text, also used as its initial StringBuilder capacity.
    /// </summary>
    private const int _logCapacity = 32000;
    private const int _cutSize = 1000;
    private const string _errorColor = "#cc4b51ff";
    private const string _warningColor = "#dbbe30ff";
    private FlatLogRepositoriesHelper _flatLogHelper;
    private StringBuilder _currentLogText;
    private StringBuilder _firstLinesOfLog;
    /// <summary>
    /// Counts addLogText calls rather than text lines, so an entry spanning several lines counts
    /// once.
    /// </summary>
    private int _numberOfLines = 0;
    private bool _hasNewError = false;
    private bool _hasNewWarning = false;
    /// <summary>
    /// Millisecond time of the last entry; zero means there is none yet, so the first entry gets no
    /// gap.
    /// </summary>
    private double _previousLogTime = 0;
    private bool _isLogCut = false;

    public SceneEvent LogTextChanged = new SceneEvent(true);

    public InMemoryTextLogRepo()
    {
        _flatLogHelper = new FlatLogRepositoriesHelper();
        _currentLogText = new StringBuilder(_logCapacity);
        _firstLinesOfLog = new StringBuilder();
    }

    void ILogRepository.OpenSection(LogSection section)
    {
        addLogText(_flatLogHelper.FormatStartSectionMessage(section));
    }

    void ILogRepository.CloseSection(LogSection section)
    {
        addLogText(_flatLogHelper.FormatClosedSectionMessage(section));   
    }

    void ILogRepository.AddLog(Log log)
    {
        string logText = _flatLogHelper.FormatInfoMessage(log, null);
        double timeMS = log.TimeSinceInit.TotalMilliseconds;

        switch (log.Level)
        {
            case LogLevel.Error:
                _hasNewError = true;
                logText = "<color=" + _errorColor + ">" + logText + "</color>";
                break;

            case LogLevel.Info:
                break;

            case LogLevel.Warning:
                _hasNewWarning = true;
                logText = "<color=" + _warningColor + ">" + logText + "</color>";
                break;  

            default:
                break;
        }

        // Gaps between entries add blank lines. With the previous entry at 1000 ms, an entry at
        // 1500 ms (a 500 ms gap) gets one blank line, while one at 4500 ms (a 3500 ms gap) passes
        // both tests and gets two.
        if (_previousLogTime > 0 && (timeMS - _previousLogTime > 300))
        {
            logText = Environment.NewLine + logText;
        }

        if (_previousLogTime > 0 && (timeMS - _previousLogTime > 3000))
        {
            logText = Environment.NewLine + logText;
        }
        
        addLogText(logText);
        _previousLogTime = timeMS;
    }

    private void addLogText(string text)
    {
        _numberOfLines++;

        // The head of the log is never trimmed, so its start stays readable after the rolling text
        // is cut.
        if (_numberOfLines <= 30)
        {
            _firstLinesOfLog.AppendLine(text);
        }

        // Trimming removes at least 1000 characters, up to the end of the first line break found
        // from index 1000 on; a log no longer than that (which a single long text overflows) goes
        // whole. If no break exists there, IndexOf returns -1 and only the first newline's length is removed.
        if (_currentLogText.Length + text.Length > _logCapacity)
        {
            _isLogCut = true;
            int firstNewLine = _currentLogText.Length > _cutSize ? _currentLogText.ToString().IndexOf(Environment.NewLine, _cutSize) : _currentLogText.Length - Environment.NewLine.Length;
            _currentLogText.Remove(0, firstNewLine + Environment.NewLine.Length);
        }

        _currentLogText.AppendLine(text);
        LogTextChanged.Invoke();
    }

    /// <summary>
    /// Read-and-reset: the first read after an error returns true, and later reads return false
    /// until the next error.
    /// </summary>
    public bool HasNewError
    {
        get
        {
            bool hadValue = _hasNewError;
            _hasNewError = false;
            return hadValue;
        }
    }

    public bool HasNewWarning
    {
        get
        {
            bool hadValue = _hasNewWarning;
            _hasNewWarning = false;
            return hadValue;
        }
    }

    public string CurrentLogText
    {
        get
        {
            return _currentLogText.ToString();
        }
    }

    public bool IsLogCut
    {
        get
        {
            return _isLogCut;
        }
    }

    public string FirstLinesOfLog
    {
        get
        {
            return _firstLinesOfLog.ToString();
        }
    }
}
