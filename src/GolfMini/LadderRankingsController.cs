/*
 * Requests one page of ladder rankings from the server and passes the parsed page, with the total
 * count for paging, to the caller's callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Talletra.Extensions;


namespace GolfMini
{
    public class LadderRankingsController
    {
        private APIAccessor _api;

        public LadderRankingsController(APIAccessor api)
        {
            _api = api;
        }

        public void FetchRankingsFromServer(Action<RankingsResults> callback, int skip, int limit)
        {
            // Sends a fixed version 2 along with skip and limit, independent of the course records
            // version.
            _api.GET<RankingsResults>("ladder/rankings", callback, null, false, new { v = 2, skip = skip, limit = limit });
        }
    }

    public class RankingsResults
    {
        public List<PlayerLadderRanking> PageRankings { get; set; }
        public int TotalCount { get; set; }
    }
}
