/*
 * Pairs an integer status with a timestamp that is DateTime.MinValue until assigned.
 */
using System;

namespace FileOnService.Models
{
    class Process_json
    {
        public int dl_status { get; set; }
        public DateTime cb_time { get; set; }
    }
}
