// Stand-in for the models of DirXObjects, the maker's engine library: models, meshes, joints, textures,
// mesh sets, the body generator and particles. It keeps the state the game reads back and draws nothing.
//
// Placeholder model file (what from3DFile reads), one item a line, '#' starts a comment:
//   mesh <name> [cx cy cz reach]   a mesh, with its centre and reach
//   joint <x> <y> <z>              a joint at that offset from the model's origin
//   texture <file>                 a texture slot, loaded (the file need not exist)
//   meshset <name> <parts>         a mesh set with one change_type entry a part
// A model with no meshset line gets one set with a part a mesh.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DirXObjects
{
    public class DirXVertex
    {
        public CustomVertex.PositionNormalTextured v;
    }

    public class DirXMesh
    {
        public string name = "";
        public Material mat;
        public bool Visible = true;
        public Vector3 center;
        public float reach = 1f;
        public List<DirXVertex> verts = new List<DirXVertex>();
        public Mesh mesh;
        public int f_count, ffv_count;

        public void Copy(DirXMesh src)
        {
            name = src.name;
            mat = src.mat;
            Visible = src.Visible;
            center = src.center;
            reach = src.reach;
            f_count = src.f_count;
            ffv_count = src.ffv_count;
        }

        public void DeformMesh() { }
    }

    public class DirXJoint
    {
        public Vector3 trans, rot;
    }

    public class DirXTexture
    {
        public string file = "";
        public Texture tex;
    }

    public class MeshSet : IDisposable
    {
        public string name = "";
        public int index, part;
        public List<int> change_type = new List<int>();
        public List<int> org_type = new List<int>();

        public MeshSet(int index, string name)
        {
            this.index = index;
            this.name = name;
        }

        // Reads what SaveProgress wrote.
        public MeshSet(BinaryReader r)
        {
            name = r.ReadString();
            index = r.ReadInt32();
            part = r.ReadInt32();
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
                change_type.Add(r.ReadInt32());
            n = r.ReadInt32();
            for (int i = 0; i < n; i++)
                org_type.Add(r.ReadInt32());
        }

        // string, then four ints when both lists are empty, as a model-less actor's placeholder writes.
        public void SaveProgress(BinaryWriter w)
        {
            w.Write(name);
            w.Write(index);
            w.Write(part);
            w.Write(change_type.Count);
            foreach (int c in change_type)
                w.Write(c);
            w.Write(org_type.Count);
            foreach (int c in org_type)
                w.Write(c);
        }

        public void Copy(MeshSet src)
        {
            name = src.name;
            index = src.index;
            part = src.part;
            change_type = new List<int>(src.change_type);
            org_type = new List<int>(src.org_type);
        }

        // Back to the set as the model file defined it.
        public void Restore()
        {
            change_type = new List<int>(org_type);
        }

        public void Dispose() { }
    }

    public class BodyGen
    {
        public int seed;
        public bool active;
        public List<Modifier> cmd = new List<Modifier>();
        public List<Modifier> bmd = new List<Modifier>();
        public List<string> names = new List<string>();
        public int form_final;

        public BodyGen(int seed)
        {
            this.seed = seed;
        }

        public void Copy(BodyGen src)
        {
            seed = src.seed;
            active = src.active;
            names = new List<string>(src.names);
            cmd = CopyList(src.cmd);
            bmd = CopyList(src.bmd);
        }

        private static List<Modifier> CopyList(List<Modifier> src)
        {
            List<Modifier> l = new List<Modifier>();
            foreach (Modifier m in src)
                l.Add(new Modifier { ind = m.ind, val = m.val, min_val = m.min_val, max_val = m.max_val });
            return l;
        }

        // The modifier of that name takes the value; a new name adds a modifier.
        public void ChangeModifier(string name, int val)
        {
            int i = names.IndexOf(name);
            if (i == -1)
            {
                names.Add(name);
                cmd.Add(new Modifier { ind = cmd.Count });
                i = names.Count - 1;
            }
            cmd[i].val = val;
            active = true;
        }

        // bool and six ints when both lists are empty, as a model-less actor's placeholder writes.
        public void SaveProgress(BinaryWriter w)
        {
            w.Write(active);
            w.Write(seed);
            w.Write(form_final);
            w.Write(cmd.Count);
            for (int i = 0; i < cmd.Count; i++)
            {
                w.Write(i < names.Count ? names[i] : "");
                w.Write(cmd[i].val);
            }
            w.Write(bmd.Count);
            foreach (Modifier m in bmd)
                w.Write(m.val);
            w.Write(0);
            w.Write(0);
        }

        public void LoadProgress(BinaryReader r)
        {
            active = r.ReadBoolean();
            seed = r.ReadInt32();
            form_final = r.ReadInt32();
            int n = r.ReadInt32();
            cmd.Clear();
            names.Clear();
            for (int i = 0; i < n; i++)
            {
                names.Add(r.ReadString());
                cmd.Add(new Modifier { ind = i, val = r.ReadInt32() });
            }
            n = r.ReadInt32();
            bmd.Clear();
            for (int i = 0; i < n; i++)
                bmd.Add(new Modifier { ind = i, val = r.ReadInt32() });
            r.ReadInt32();
            r.ReadInt32();
        }
    }

    public class Particle
    {
        public Vector3 pos;
        public float size, rsize;
        public int delay;
    }

    public class ParticleFlow
    {
        public int stick_type;
        public Matrix Act_World = Matrix.Identity;
        public List<Particle> p = new List<Particle>();
    }

    public class StuckParticle
    {
        public Vector3 pos, normal;
        public int mesh, type;
        public float size;
    }

    public class ParticleStick
    {
        public List<StuckParticle> stuck = new List<StuckParticle>();

        public void Stick(Vector3 pos, Vector3 normal, int mesh, float size, int type)
        {
            stuck.Add(new StuckParticle { pos = pos, normal = normal, mesh = mesh, size = size, type = type });
        }
    }

    public class ParticleGroup
    {
        public List<ParticleFlow> pf = new List<ParticleFlow>();
        public ParticleStick stick = new ParticleStick();

        public void Reset()
        {
            foreach (ParticleFlow f in pf)
                f.p.Clear();
        }

        public void Clear()
        {
            pf.Clear();
            stick.stuck.Clear();
        }
    }

    public class DirXModel : IDisposable
    {
        public List<DirXMesh> dm = new List<DirXMesh>();
        public List<DirXJoint> jo = new List<DirXJoint>();
        public List<DirXTexture> td = new List<DirXTexture>();
        public List<MeshSet> ms = new List<MeshSet>();
        public MeshSet temp_ms = new MeshSet(0, "");
        public int act_ms, override_ms = -1, temp_set = -1;
        public BodyGen bgen;
        public Animation anim, null_anim;
        public ParticleGroup pg = new ParticleGroup();
        public string file = "";
        public float scale = 1f;
        public int index;
        public Matrix Act_World = Matrix.Identity;
        private Device device;
        private Random ra1;

        public DirXModel() : this(null, 0) { }

        public DirXModel(Device device, int seed)
        {
            this.device = device;
            ra1 = new Random(seed);
            bgen = new BodyGen(seed);
            anim = null_anim = new Animation(seed);
        }

        // Reads the placeholder model dir + path (see the top of this file); a missing file leaves the model empty.
        public void from3DFile(Device device, string dir, string path, float scale, int index, bool load)
        {
            this.device = device;
            this.scale = scale;
            this.index = index;
            file = path;
            dm.Clear();
            jo.Clear();
            td.Clear();
            ms.Clear();
            string full = dir + path;
            if (!File.Exists(full))
                return;
            foreach (string raw in File.ReadAllLines(full))
            {
                string line = raw.Split('#')[0].Trim();
                if (line == "")
                    continue;
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                switch (f[0])
                {
                    case "mesh":
                        DirXMesh m = new DirXMesh { name = f.Length > 1 ? f[1] : "" };
                        if (f.Length > 5)
                        {
                            m.center = new Vector3(F(f[2]), F(f[3]), F(f[4]));
                            m.reach = F(f[5]);
                        }
                        m.mat.Ambient = m.mat.Diffuse = System.Drawing.Color.White;
                        dm.Add(m);
                        break;
                    case "joint":
                        jo.Add(new DirXJoint { trans = new Vector3(F(f[1]), F(f[2]), F(f[3])) });
                        break;
                    case "texture":
                        td.Add(new DirXTexture { file = f.Length > 1 ? f[1] : "" });
                        td[td.Count - 1].tex = new Texture { file = td[td.Count - 1].file };
                        break;
                    case "meshset":
                        MeshSet s = new MeshSet(ms.Count, f[1]);
                        for (int i = 0; i < int.Parse(f[2]); i++)
                            s.org_type.Add(0);
                        s.Restore();
                        ms.Add(s);
                        break;
                }
            }
            if (ms.Count == 0)
            {
                MeshSet s = new MeshSet(0, "default");
                for (int i = 0; i < dm.Count; i++)
                    s.org_type.Add(0);
                s.Restore();
                ms.Add(s);
            }
            temp_ms = new MeshSet(0, "");
            temp_ms.Copy(ms[0]);
        }

        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public void Draw(int modifier) { }

        public void Tick(int step)
        {
            if (anim != null)
                anim.Tick(step);
        }

        public void Tick(double step)
        {
            Tick((int)step);
        }

        public void SetAnim(Animation a, int phase, bool reset)
        {
            if (a == null)
                return;
            anim = a;
            if (phase >= 0)
                anim.ChangePhase(phase, 0);
        }

        public void StopAllAnims(bool reset)
        {
            anim = null_anim;
        }

        // Selects mesh set 'set'; part names the part of the body it dresses (0 all).
        public void InitMeshSet(int set, int part)
        {
            if (set < 0 || set >= ms.Count)
                return;
            act_ms = set;
            ms[set].part = part;
        }

        // Dresses part with set for good; def tells that set is the wearer's default clothes.
        public void PermanentMSChange(int set, int part, bool def)
        {
            if (part < 0 || part >= ms[act_ms].change_type.Count)
                return;
            ms[act_ms].change_type[part] = set;
            ms[act_ms].org_type[part] = set;
        }

        // set -1 ends the temporary change.
        public void TemporalMSChange(int set)
        {
            temp_set = set;
            if (set >= 0 && set < ms.Count)
                temp_ms.Copy(ms[set]);
        }

        public void ModFromBgen(int src) { }

        public void RandomizeModifiers()
        {
            RandomizeModifiers(ra1.Next());
        }

        public void RandomizeModifiers(int seed)
        {
            Random r = new Random(seed);
            foreach (Modifier m in bgen.cmd)
                m.Randomize(r.Next());
            foreach (Modifier m in bgen.bmd)
                m.Randomize(r.Next());
        }

        // The model-space matrix of a joint; the origin when the model has no such joint.
        public Matrix JointPos(int i)
        {
            if (i < 0 || i >= jo.Count)
                return Matrix.Identity;
            return Matrix.RotationZ(jo[i].rot.Z) * Matrix.RotationY(jo[i].rot.Y) * Matrix.RotationX(jo[i].rot.X)
                * Matrix.Translation(jo[i].trans * scale);
        }

        public Matrix DMTranslation(int i)
        {
            return Matrix.Identity;
        }

        public void RotateJoint(int i, Vector3 rot, bool absolute)
        {
            if (i < 0 || i >= jo.Count)
                return;
            jo[i].rot = absolute ? rot : jo[i].rot + rot;
        }

        public void Dispose()
        {
            dm.Clear();
        }
    }
}
