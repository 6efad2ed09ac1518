/*
 * Holds three integer fields and has no behaviour of its own.
 */
namespace RPGView
{
    public class SItemInfo
    {
        public int ic;
        public int it;
        public int nmr;

    }
}
