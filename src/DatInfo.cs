namespace RPGView
{
    /// <summary>
    /// A plain id/value pair with no serialization of its own.
    /// </summary>
    public class DatInfo
    {
        public int id, val;
        public DatInfo()
        {
        }

        public DatInfo(int id, int val)
        {
            this.id = id;
            this.val = val;
        }
    }
}
