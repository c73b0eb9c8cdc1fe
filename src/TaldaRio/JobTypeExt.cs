/*
 * Tests that every bit of flag is set in the job type's byte value.
 */
namespace TaldaRio
{
    internal static class JobTypeExt
    {
        internal static bool Has(this TalsavikConnection.JobType jobType, uint flag)
        {
            return ((byte)jobType & flag) == flag;
        }
    }
}
