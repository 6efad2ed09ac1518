/*
 * Holds three integers that are written and read as consecutive 32-bit values in the order type,
 * ind, val, so Save and Load must keep that order.
 */
namespace RPGView
{
    public class BGenData
    {
        public int type, ind, val;
        
        public BGenData()
        {
        }
        
        public BGenData(System.IO.BinaryReader r)
        {
            Load(r);
        }

        public string GetString()
        {
            string s = "CMD ";
            // Only type 1 gets the BMD prefix, and every other value, including 0, gets CMD. For
            // example, type 1, ind 3, val 7 gives "BMD 3: 7".
            if (type == 1)
                s = "BMD ";
            s += ind + ": " + val;
            return s;
        }

        public void Save(System.IO.BinaryWriter w)
        {
            w.Write(type);
            w.Write(ind);
            w.Write(val);
        }

        public void Load(System.IO.BinaryReader r)
        {
            type = r.ReadInt32();
            ind = r.ReadInt32();
            val = r.ReadInt32();
        }
    }
}
