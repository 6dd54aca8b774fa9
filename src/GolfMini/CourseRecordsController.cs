/*
 * Fetches pages of course records from the server and builds the score object a client submits.
 * Both carry the same course-record version and the course's id. It also exposes a named
 * high-score event for subscribers.
 */
using System;
using UnityEngine;
using GolfMini.Model;
using Talletra.Extensions;

namespace GolfMini
{
    public class CourseRecordsController
    {
        APIAccessor _api;
        Talletra.Logging.ILogger _log;
        Talletra.Flows.SimpleEvent _newHighScore;
        const int NEW_COURSERECORD_RETURNCODE = 1;
        /// <summary>
        /// Sent with every records query and put into every built score, so queries and submitted
        /// scores always carry the same value.
        /// </summary>
        const int _currentCourseRecordVersion = 5; //This is the version number that needs to be incremented any time the content of the course might change.

        public CourseRecordsController(APIAccessor api)
        {
            _api = api;
            _log = Talletra.Logging.Logger.Current;
            _newHighScore = new Talletra.Flows.SimpleEvent("new high score");
        }

        public Talletra.Flows.IEvent NewHighScore { get { return _newHighScore; } }

        public void FetchRecordsFromServer(Course course, Action<CourseRecords> callback, int skip, int limit)
        {
            // The anonymous object supplies the request parameters: v is the record version, c the
            // course id, and skip/limit page through results. For example, skip 20 with limit 10
            // asks for the third page of ten.
            _api.GET<CourseRecords>("course-records", callback, null, false, new { v = _currentCourseRecordVersion, c = course.Id, skip = skip, limit = limit });
        }
            
        public CourseScore GetScoreToSend(int[] laneScores, Course course)
        {
            // The lane scores array is assigned by reference, not copied, so later changes to it
            // by the caller show up in the returned score.
            return new CourseScore()
            {
                LaneScores = laneScores,
                Version = _currentCourseRecordVersion,
                Course = course.Id,
            };
        }
    }
}
