/*
 * Describes one update: a table, field, subfield and position, the target ids, and a value.
 */
using System;
using System.Collections.Generic;

namespace FileOnService.Models
{
    class UpdateField
    {
        public string field { get; set; }
        public List<int> ids { get; set; }
        public int pos { get; set; }
        public string subField { get; set; }
        public string table { get; set; }
        /// <summary>
        /// Typed as object, so a value of any type can be carried.
        /// </summary>
        public Object val { get; set; }
    }
}
