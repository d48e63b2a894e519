/*
 * Pairs a table name with its integer row count.
 */
namespace FileOnService.Models
{
    class Table
    {
        public string table_name { get; set; }
        public int table_rows { get; set; }
    }
}
