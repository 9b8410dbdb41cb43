/*
 * Posts a batch of positions and their times as two pipe-joined strings; PositionsResponseModel
 * reports FailEntries back.
 */
using System;
using System.Linq;

namespace TelbeTra.WebService
{
    public class PositionsRequestModel
    {
        public string[] Positions { get; set; }
        public DateTime[] Times { get; set; }
    }

    public class PositionsResponseModel
    {
        public int FailEntries { get; set; }
    }

    public class Positions: BaseService 
    {
        public RestServiceResponse<PositionsResponseModel> Post(PositionsRequestModel request) 
        {
            // Example: positions ["a","b"] become "a|b". A null Positions or Times array throws
            // here, before any request starts, and not through Fail.
            var arg = string.Join("|", request.Positions);
            var times = string.Join("|", request.Times.Select(x => x.ToDateTimeOffsetFormat()));
            return base.Post<PositionsResponseModel>("Positions", new { positions = arg, times = times });
        }
    }
}
