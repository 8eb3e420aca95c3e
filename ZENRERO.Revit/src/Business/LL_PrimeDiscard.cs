using System.Runtime.InteropServices;

namespace ZENRERO.Revit.Business
{
    [ComVisible(false)]
    public class LL_PrimeDiscard
    {
        /// <summary>
        /// -1 means no prime assigned.
        /// </summary>
        public int prime = -1;                 // prime value for the values for a given category
        public LL_PrimeDiscard link = null;

        /// <summary>
        /// Node of a list of primes to drop; link starts null.
        /// </summary>
        public LL_PrimeDiscard(int prime)
        {
            this.prime = prime;
            this.link = null;
        }
    }
}
