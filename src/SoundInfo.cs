/*
 * Stores a file name with two integers, dist and prob, which are serialized in the order file,
 * dist, prob.
 */
namespace RPGView
{
    public class SoundInfo
    {
        public string file;
        /// <summary>
        /// dist starts at 40 only with the parameterless constructor; the other constructor sets
        /// it, and Load overwrites it.
        /// </summary>
        public int prob, dist = 40;

        public SoundInfo(string file, int dist)
        {
            this.file = file;
            this.dist = dist;
        }

        public SoundInfo()
        {
        }

        public void Save(System.IO.BinaryWriter w)
        {
			w.Write(file);
			w.Write(dist);
			w.Write(prob);
        }

        public void Load(System.IO.BinaryReader r)
        {
            file = r.ReadString();
            dist = r.ReadInt32();
            prob = r.ReadInt32();
        }
    }
}
