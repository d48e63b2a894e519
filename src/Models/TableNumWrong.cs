/*
 * Bundles a TableFiles set, an integer batch count, a directory path and a Thread reference.
 */
using System.Threading;

namespace FileOnService.Models
{
    /// <summary>
    /// 用于异常文件处理的结构体
    /// </summary>
    class TableNumWrong
    {
        public TableFiles tf { get; set; }
        public int numOnetime { get; set; }
        public string pathWrongDiretory { get; set; }
        public Thread myThread { get; set; }
    }
}
