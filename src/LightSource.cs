using Microsoft.DirectX;
using System.IO;

namespace RPGView
{
    // class handles world light sources
    public class LightSource
    {
        public int type = 1; //type of light
        public int lig_ind; //related record in light info class
        public int range = 50; //range of source
        public int bc_ind; //script to run when player goes into range
        public int bc_pdef; //person scripts come from
        public bool is_on = false; //on / off
        public bool init = false; //if already launched once
        public bool on_map = false; //if light source is active on current map
        public int ac_ind; //active script where scripts come from
        public Vector3 pos; //position of source

        public LightSource() {
        }

        public LightSource(BinaryReader r) {
            Load(r);
        }

        public void Save(BinaryWriter w) {
            // Layout: ints, is_on, pos as three floats, ac_ind, bc_pdef, then one reserved int.
            // init and on_map are not stored.
            w.Write(type);
            w.Write(lig_ind);
            w.Write(range);
            w.Write(bc_ind);
            w.Write(is_on);
            w.Write(pos.X);
            w.Write(pos.Y);
            w.Write(pos.Z);
            w.Write(ac_ind);
            w.Write(bc_pdef);
            w.Write(0);
        }

        public void Load(BinaryReader r) {
            type = r.ReadInt32();
            lig_ind = r.ReadInt32();
            range = r.ReadInt32();
            bc_ind = r.ReadInt32();
            is_on = r.ReadBoolean();
            pos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            ac_ind = r.ReadInt32();
            bc_pdef = r.ReadInt32();
            r.ReadInt32();
            // Any light read from a stream counts as already launched.
            init = true;
        }
    }
}
