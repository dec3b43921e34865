// Stand-in for the processor vendor's P-state library, which reads the rated core speeds from the
// processor itself: a device that can't be had here.
using System.Collections.Generic;

namespace AMDPStateManaged
{
    public class PStateManaged
    {
        /// <summary>
        /// The P-state speeds in MHz, in ascending order.
        /// </summary>
        public List<int> GetPStates()
        {
            return new List<int> { 1400, 2800, 3600 };
        }
    }
}
