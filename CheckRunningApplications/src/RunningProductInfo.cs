/*
 * One row of a license database Usage table: a product id and a process id.
 */
namespace CheckRunningApplications
{
    internal class RunningProductInfo
    {
        public int ProductId { get; set; }
        public int ProcessId { get; set; }
    }
}
