namespace AskaSettingsPlus.Core
{
    // The section a page step lands on: the neighbour in that direction, held at the first and the
    // last section.
    internal static class SectionStep
    {
        internal static int Next(int count, int current, int direction)
        {
            int next = current + direction;
            if (next < 0) return 0;
            return next >= count ? count - 1 : next;
        }
    }
}
