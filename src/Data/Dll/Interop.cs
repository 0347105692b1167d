namespace CyleMex.Data.Dll
{
    public static class Interop
    {
        /// <summary>
        /// The settling time in samples: from the sample where the velocity comes to rest for good
        /// to the sample from which every error stays within the in-position range.
        /// </summary>
        /// <returns>The settling time in samples, or -1 when the velocity never comes to rest or the error never settles.</returns>
        public static int CalculateINPTime(int[] velocity, int[] error, uint inpPosition, ushort count)
        {
            // count must not exceed either array's length.
            int start = count;
            while (start > 0 && velocity[start - 1] == 0)
            {
                start--;
            }
            if (start == count)
            {
                return -1;
            }

            int end = count;
            // end never passes start. With velocity {5,3,0,0,0}, error {9,7,6,2,1} and inpPosition
            // 3, start is 2, end is 3 and the result is 1.
            while (end > start && error[end - 1] <= inpPosition)
            {
                end--;
            }
            if (end == count)
            {
                return -1;
            }
            return end - start;
        }
    }
}
