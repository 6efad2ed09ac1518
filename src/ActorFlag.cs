/*
 * Holds a named boolean flag with a start value, a current value and an integer reset setting.
 * Only the start value and reset are stored, and loading resets the current value to the start
 * value.
 */
using System.IO;

namespace RPGView
{
    public class ActorFlag
    {
        public string name;
        public bool start_val;
        public bool val;
        public int reset;

        public ActorFlag()
        {
        }
        public ActorFlag(ActorFlag src)
        {
            Copy(src);
        }
        /// <summary>
        /// Copies all four fields, including the current val.
        /// </summary>
        public void Copy(ActorFlag af)
        {
            name = af.name;
            start_val = af.start_val;
            val = af.val;
            reset = af.reset;
        }
        /// <summary>
        /// val is not written, so a loaded flag always begins at start_val.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            w.Write(name);
            w.Write(start_val);
            w.Write(reset);
        }
        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            start_val = r.ReadBoolean();
            reset = r.ReadInt32();
            val = start_val;
        }
    }
}
