/*
 * Loads building templates from binary .bui files and grows a 2D dungeon layout by attaching
 * rotated copies of them to open connection points. DungGen holds three shared lists: templates
 * (bui), connection points (dgc) and placed buildings (mb). Generate repeatedly takes the deepest
 * open connection, asks CheckConnection which template and connector fit there without overlapping
 * placed buildings, and places one. Each placement spawns child connections that share the
 * remaining depth. A final pass may swap one far building for a special template, then shifts all
 * coordinates so none is negative.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using System.Drawing.Imaging;

using System.IO;
using System.Windows.Forms;



namespace RPGView
{
 #region Dungeon
 public class DungGen
 {
  public string resp_dir;
  public string main_dir;
  /// <summary>
  /// Template list; MapBui.ind indexes it. CheckConnection and RotateBuilding overwrite each
  /// template's rotated bounds while testing, so those values only describe the most recent test.
  /// </summary>
  public List<DGBuild> bui = new List<DGBuild>();
  /// <summary>
  /// The start connection is always index 0; each later entry stores its parent's index in master.
  /// </summary>
  public List<DGConnection> dgc = new List<DGConnection>();
  /// <summary>
  /// Each entry's dgc_ind begins with the connection it was attached to, followed by the
  /// connections created from its other connectors.
  /// </summary>
  public List<MapBui> mb = new List<MapBui>();

  /// <summary>
  /// After Generate, off_x/off_y hold the shift that made every coordinate non-negative, and
  /// size_x/size_y hold the largest coordinate after that shift.
  /// </summary>
  public float size_x, size_y, off_x, off_y;

  public DungGen(string resp_dir){this.resp_dir = resp_dir;}

  public void GetBuilds(string mdir)
  {
   main_dir = mdir;
   // The order of this file list fixes the template indexes that the seeded random choices draw
   // from.
   string[] fd = Directory.GetFiles(resp_dir+"\\"+mdir, "*.bui", SearchOption.AllDirectories);
   bui.Clear();
   foreach(string s in fd)
   {
    bui.Add(new DGBuild(s));
   }
  }

  /// <summary>
  /// Grows the map from one start connection. It always expands the open connection with the
  /// largest remaining depth, so a branch is built out before shallower ones. Only the start can
  /// have a depth of 0 or less, and it is still picked, so the map gets at least one building.
  /// </summary>
  public void Generate(int depth, int branching, int seed)
  {
   bool loop = true, searching;
   int dgci, bui_ind, ad_ind, depth_gcd, corr_level, sai, dgc_sel;
   float far;
   List<int> cand = new List<int>();
   List<int> cand2 = new List<int>();
   Random rx = new Random(seed);

   mb.Clear();
   dgc.Clear();
   // The start sits at the origin with angle 0 and corr -1. The -1 keeps corridor ends away from
   // it and gives its children corridor level 0.
   dgc.Add(new DGConnection(0, 0, 0, depth, -1));  // Start
   sai = depth;
   while(loop)
   {
    //Search free Connection
    depth_gcd = int.MinValue;  dgci = (-1);
    // The strict > sends ties to the earliest entry, so among equal depths the oldest connection
    // is expanded first.
    for(int i = 0;i < dgc.Count;i++)
     if((!dgc[i].filled)&&(dgc[i].depth > depth_gcd))
     {dgci = i; depth_gcd = dgc[i].depth;}
    // Generate
    if(dgci != (-1))
    {
     depth = dgc[dgci].depth;
     cand.Clear();
     // Step 1: determine possible insert
     for(int i = 0;i < bui.Count;i++) if(bui[i].pos_info != 2) 
     {
      cand2.Clear();
      for(int j = 0;j < bui[i].con.Count;j++)
        if(CheckConnection(i, j, dgci, -1)) cand2.Add(j);
      // Standard
      if((cand2.Count > 0)&&(depth <= 2)&&(bui[i].role_info == 0))
       cand.Add(i);
      // Corr
      if((cand2.Count > 0)&&(depth > 1)&&(bui[i].role_info == 1)&&(dgc[dgci].corr < 2)) // Corridor Level + 2 max
       cand.Add(i);
      // Corr_end
      if((cand2.Count > 0)&&(depth > 1)&&(bui[i].role_info == 2)&&(dgc[dgci].corr != (-1)))
       cand.Add(i);
     }
     // If no candidate available select any standard candidate
     if(cand.Count == 0)
     {
      // Fallback: any fitting role-0 template, whatever the depth or corridor level.
      for(int i = 0;i < bui.Count;i++) if(bui[i].role_info == 0)
      if(bui[i].pos_info != 2) 
      {
       cand2.Clear();
       for(int j = 0;j < bui[i].con.Count;j++)
        if(CheckConnection(i, j, dgci, -1)) cand2.Add(j);
       if(cand2.Count > 0) cand.Add(i);
      }
     }

     if(cand.Count > 0)
     {
      // Step 2: choose and place building
      bui_ind = cand[rx.Next(cand.Count)];
      cand2.Clear();
      for(int j = 0;j < bui[bui_ind].con.Count;j++)
       if(CheckConnection(bui_ind, j, dgci, -1)) cand2.Add(j);
      ad_ind = cand2[rx.Next(cand2.Count)];
      // The last CheckConnection call left this template rotated for another connector, with
      // translated bounds. Rotating again gives bounds relative to the chosen connector, so the
      // connection position is added below.
      bui[bui_ind].RotateBuilding(ad_ind, dgc[dgci].rot);
      dgc[dgci].connect = true;
  
      mb.Add(new MapBui());
      mb[mb.Count - 1].x1 = bui[bui_ind].rx1 + dgc[dgci].px;
      mb[mb.Count - 1].y1 = bui[bui_ind].ry1 + dgc[dgci].py;
      mb[mb.Count - 1].x2 = bui[bui_ind].rx2 + dgc[dgci].px;
      mb[mb.Count - 1].y2 = bui[bui_ind].ry2 + dgc[dgci].py;
      mb[mb.Count - 1].rot = bui[bui_ind].rrot;
      mb[mb.Count - 1].ind = bui_ind;
      mb[mb.Count - 1].dgc_ind.Add(dgci);
      // Step 3: generate next generation DGC
      depth_gcd = dgc[dgci].depth - 1; sai--;
      // A building placed on a depth-1 connection gets no children, which ends that branch.
      if(depth_gcd > 0)
      {
       cand.Clear();
       // Standard Branching
       for(int j = 0;j < bui[bui_ind].con.Count;j++) if(j != ad_ind)
       {
        // One slot for each connector except the one used for attaching, kept in connector order.
        cand.Add(0);
       }     
      
       // Determine Corr or Dung
       for(int i = 0;i < cand.Count;i++)
       {
        // Each slot but the last takes rx.Next(remaining); the last takes what is left. Example:
        // parent depth 5 gives 4 for three slots; draws 2 and 0 leave 2 for the last slot.
        if(i < cand.Count - 1) cand[i] = rx.Next(depth_gcd); else cand[i] = depth_gcd;
        depth_gcd -= cand[i];
       }
       // Put to DGC_lib
       depth_gcd = dgc[dgci].depth - 1;
       sai = 0;
       for(int j = 0;j < bui[bui_ind].con.Count;j++) if(j != ad_ind)
       {
        // The corridor level rises only when the placed building is a corridor, so corridor chains
        // stop after level 2.
        if(dgc[dgci].corr == -1) corr_level = 0;
        else if((dgc[dgci].corr >= 0)&&(bui[bui_ind].role_info == 1)) corr_level = dgc[dgci].corr+1;
        else corr_level = 0;
        // A connector whose share is 0 gets no connection and stays unused.
        if(cand[sai] > 0)
        {
         // Position is the rotated connector offset plus the parent position; the Z of rot_con is
         // the connector's facing as a map angle.
         dgc.Add(new DGConnection(bui[bui_ind].rot_con[j].X + dgc[dgci].px,
          bui[bui_ind].rot_con[j].Y + dgc[dgci].py, bui[bui_ind].rot_con[j].Z, cand[sai], corr_level));
         dgc[dgc.Count-1].master = dgci;
         mb[mb.Count - 1].dgc_ind.Add(dgc.Count - 1);
        }
        sai++;
       }
      }
     }
     // The connection is marked even when nothing fitted, so each one is handled once and the loop
     // ends.
     dgc[dgci].filled = true;
    }
    
    loop = false;
    for(int i = 0;i < dgc.Count;i++) if(!dgc[i].filled) loop = true;
   }
  
   // Interconnect Corridors, just one time
   cand.Clear(); dgci = (-1);
   // Picks one pos_info 2 template at random; with none, dgci stays -1 and the swap is skipped.
   for(int i = 0;i < bui.Count;i++) if(bui[i].pos_info == 2) cand.Add(i);
   if(cand.Count > 0) dgci = cand[rx.Next(cand.Count)];
   
   cand.Clear();
   // Find longest that is available
   for(int i = 0;i < mb.Count;i++)
   {
    far = (-1); dgc_sel = -1;
    for(int j = 0;j < mb.Count;j++) 
     if((bui[mb[j].ind].role_info == 0)&&(!cand.Contains(j))&&
      (((new Vector3(mb[j].MX, mb[j].MY, 0))).Length() > far))
     {
      far = (new Vector3(mb[j].MX, mb[j].MY, 0)).Length();
      dgc_sel = j;
     }
    if(dgc_sel != (-1)) cand.Add(dgc_sel);
   }
  
   searching = true;
   sai = 0;
   if(dgci != (-1))
   while((searching)&&(sai < cand.Count)&&(mb[cand[sai]].dgc_ind.Count > 0))
   {
    cand2.Clear();
    dgc_sel = mb[cand[sai]].dgc_ind[0];
    for(int j = 0;j < bui[dgci].con.Count;j++)
     if(CheckConnection(dgci, j, dgc_sel, cand[sai])) cand2.Add(j);
    if(cand2.Count > 0)
    {
     ad_ind = cand2[rx.Next(cand2.Count)];
     bui[dgci].RotateBuilding(ad_ind, dgc[dgc_sel].rot);

     // The entry gets new bounds, rotation and template index; its dgc_ind list and child
     // connections are kept.
     mb[cand[sai]].x1 = bui[dgci].rx1 + dgc[dgc_sel].px;
     mb[cand[sai]].y1 = bui[dgci].ry1 + dgc[dgc_sel].py;
     mb[cand[sai]].x2 = bui[dgci].rx2 + dgc[dgc_sel].px;
     mb[cand[sai]].y2 = bui[dgci].ry2 + dgc[dgc_sel].py;
     mb[cand[sai]].rot = bui[dgci].rrot;
     mb[cand[sai]].ind = dgci;
     searching = false;     
    }
    else sai++;
   }
   
   //move to 0,0
   off_x = 0;  off_y = 0;
   // off becomes the most negative coordinate, or 0. Example: smallest x1 -35 gives off_x 35 after
   // negation, so that edge moves to 0.
   for(int i = 0;i < mb.Count;i++)
   {
    if((mb[i].x1 < 0)&&(mb[i].x1 < off_x)) off_x = mb[i].x1;
    if((mb[i].x2 < 0)&&(mb[i].x2 < off_x)) off_x = mb[i].x2;
    if((mb[i].y1 < 0)&&(mb[i].y1 < off_y)) off_y = mb[i].y1;
    if((mb[i].y2 < 0)&&(mb[i].y2 < off_y)) off_y = mb[i].y2;
   }
   off_x *= (-1);  off_y *= (-1);
   for(int i = 0;i < mb.Count;i++)
   {
    mb[i].x1 += off_x;  mb[i].x2 += off_x;
    mb[i].y1 += off_y;  mb[i].y2 += off_y;
   }
   size_x = 0; size_y = 0;
   for(int i = 0;i < mb.Count;i++)
   {
    if(mb[i].x1 > size_x) size_x = mb[i].x1;
    if(mb[i].x2 > size_x) size_x = mb[i].x2;
    if(mb[i].y1 > size_y) size_y = mb[i].y1;
    if(mb[i].y2 > size_y) size_y = mb[i].y2;
   }
   // Connections take the same shift so they stay aligned with the buildings.
   for(int i = 0;i < dgc.Count;i++)
   {
    dgc[i].px += off_x;   dgc[i].py += off_y;
   }

  }
  
  /// <summary>
  /// Rotates template bi so connector ci meets the connection's angle and moves its bounds to the
  /// connection point; these changed bounds stay on the template. Returns false if any sample point
  /// overlaps a placed building other than exclude_mb. With mb empty it returns true.
  /// </summary>
  public bool CheckConnection(int bi, int ci, int dgc_ind, int exclude_mb)
  {
   bool ret = true;
   float fx, fy;

   // Rotate & Trans Building
   bui[bi].RotateBuilding(ci, dgc[dgc_ind].rot);
   bui[bi].rx1 += dgc[dgc_ind].px;   
   bui[bi].ry1 += dgc[dgc_ind].py;
   bui[bi].rx2 += dgc[dgc_ind].px;
   bui[bi].ry2 += dgc[dgc_ind].py;
   // Check own boxes
   for(int k = 0;k < mb.Count;k++) if(k != exclude_mb)
   for(int i = 1;i < (bui[bi].rx2-bui[bi].rx1);i++)
   for(int j = 1;j < (bui[bi].ry2-bui[bi].ry1);j++)
   {
    fx = bui[bi].rx1 + i;  fy = bui[bi].ry1 + j;
    if((fx > mb[k].x1+1)&&(fx < mb[k].x2-1)
     &&(fy > mb[k].y1+1)&&(fy < mb[k].y2-1))
     ret = false;
   }

   return ret; 
  }
 }
 
 /// <summary>
 /// A placed building in map coordinates; rot is the template's rrot at placement.
 /// </summary>
 public class MapBui
 {
  public float x1, x2, y1, y2, rot;
  public int ind;
  
  public float MX{get{return (x2+x1)/2;}}
  public float MY{get{return (y2+y1)/2;}}
  
  public List<int> dgc_ind = new List<int>();
 }
 
 /// <summary>
 /// depth is the growth budget left at this point, corr the corridor chain level (-1 only for the
 /// start), filled marks it as handled and connect marks that a building was attached.
 /// </summary>
 public class DGConnection
 {
  public float px, py, rot;
  public int depth, corr, master = (-1);
  public bool filled = false, connect = false;
  
  public DGConnection(float px, float py, float rot, int depth, int corr)
  {
   this.px = px;  this.py = py;  this.rot = rot;
   this.depth = depth;  this.corr = corr;
  }
 }

 /// <summary>
 /// After loading, x2/y2 are the template's width and height. rx1..ry2 are rotated bounds relative
 /// to the attaching connector, and rrot is the rotation used.
 /// </summary>
 public class DGBuild
 {
  public int sx, sy;
  public float x1, y1, x2, y2, mx, my, rx1, ry1, rx2, ry2, rrot;
  public string bname = "", fname = "";
  public int type1 = -1, type2 = -1, role_info = 0, pos_info = 0;
  
  public List<DGComponent> comp = new List<DGComponent>();
  public List<Vector3> con = new List<Vector3>();
  public List<Vector3> rot_con = new List<Vector3>();
  
  public DGBuild(){}
  public DGBuild(string fname){LoadBuild(fname);}
  public void RotateBuilding(int ci, float rot_z)
  {
   Vector3[] pos = new Vector3[4];
   // Adding pi turns connector ci to face against the connection's angle so the two meet. The
   // loops keep the angle within -2pi to 2pi.
   float new_angle = (-con[ci].Z+rot_z)+3.14159265f;

   // Generate new rotated connections
   while(new_angle > 6.283185307179586) new_angle -= 6.28318531f;
   while(new_angle < (-6.283185307179586)) new_angle += 6.28318531f;
   rrot = new_angle;
   
   // Box corners and connectors are taken relative to connector ci. rot_con[ci] is then the zero
   // vector, so rotation happens about that connector.
   pos[0] = new Vector3(0, 0, 0) - con[ci];
   pos[1] = new Vector3(x2, 0, 0) - con[ci];
   pos[2] = new Vector3(0, y2, 0) - con[ci];
   pos[3] = new Vector3(x2, y2, 0) - con[ci];
   
   rot_con.Clear();
   for(int i = 0;i < con.Count;i++)
    rot_con.Add(con[i] - con[ci]);
    
   for(int i = 0;i < pos.Length;i++)
   {
    pos[i] = RotatePoint(pos[i], rot_con[ci], new_angle);
   }
   
   for(int i = 0;i < rot_con.Count;i++)
   {
    rot_con[i] = RotatePoint(rot_con[i], rot_con[ci], new_angle);
    rot_con[i] = new Vector3(rot_con[i].X, rot_con[i].Y, con[i].Z + new_angle);
   }
    
   // Example: a 20x10 box with connector (10,0) rotated by pi has corners near (10,0), (-10,0),
   // (10,-10), (-10,-10), giving about -10..10 by -10..0.
   rx1 = 100000; ry1 = 100000; rx2 = -100000; ry2 = -100000;
   for(int i = 0;i < pos.Length;i++)
   {
    if(pos[i].X < rx1) rx1 = pos[i].X;
    if(pos[i].Y < ry1) ry1 = pos[i].Y;
    if(pos[i].X > rx2) rx2 = pos[i].X;
    if(pos[i].Y > ry2) ry2 = pos[i].Y;
   }
   
  }
  
  /// <summary>
  /// Standard 2D counterclockwise rotation in the XY plane about center; Z passes through
  /// unchanged.
  /// </summary>
  public Vector3 RotatePoint(Vector3 point, Vector3 center, float angle)
  {
   float x = (float)(Math.Cos(angle) * (point.X - center.X) - Math.Sin(angle) * (point.Y - center.Y) + center.X);
   float y = (float)(Math.Sin(angle) * (point.X - center.X) + Math.Cos(angle) * (point.Y - center.Y) + center.Y);
   return new Vector3(x, y, point.Z);
  }
  
  public void LoadBuild(string fname)
  {
   this.fname = fname;
   // If the file is missing, only fname is set; no components or connectors are loaded.
   if(File.Exists(fname))
   {
    int comp_count, con_count, component_info;
    using (FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read))
    {
     using(BinaryReader br = new BinaryReader(fs))
     {
      // Header: component count, two floats and an int that are skipped, then a flag for the info
      // block.
      comp_count = br.ReadInt32(); br.ReadSingle(); br.ReadSingle(); br.ReadInt32();
      component_info = br.ReadInt32();
      // Component Info
      if(component_info == 1)
      {
       bname = br.ReadString();
       type1 =  br.ReadInt32();  type2 =  br.ReadInt32();
       role_info = br.ReadInt32();  pos_info = br.ReadInt32();
       br.ReadInt32();  br.ReadInt32();
       con_count = br.ReadInt32();
       for(int i = 0;i < con_count;i++)
       {
        br.ReadInt32();  br.ReadSingle(); br.ReadSingle(); br.ReadSingle(); br.ReadSingle();
       }
      }
      
      // Five header ints are read and dropped so the stream reaches the component records.
      br.ReadInt32();  br.ReadInt32();  br.ReadInt32();  br.ReadInt32();  br.ReadInt32();
      
      comp.Clear();
      for(int i = 0;i < comp_count;i++) 
      {
       comp.Add(new DGComponent(br));
      }
     }
    }
    // Determine Sizes and Bounds
    x2 = -1000;  y2 = -1000;  x1 = 10000;  y1 = 10000;
    con.Clear();
    for(int i = 0;i < comp.Count;i++)
    {
     if(comp[i].trans.X > x2) x2 = comp[i].trans.X;
     if(comp[i].trans.Y > y2) y2 = comp[i].trans.Y;
     if(comp[i].trans.X < x1) x1 = comp[i].trans.X;
     if(comp[i].trans.Y < y1) y1 = comp[i].trans.Y;

     if(comp[i].rem_wall)
     {
      // Only rem_wall components become connectors. Their angle is cut to milliradians modulo
      // 6283: 7.0 gives 0.717, while -1.5 stays -1.5 because the remainder keeps the sign.
      con.Add(new Vector3(comp[i].trans.X, comp[i].trans.Y, ((int)(comp[i].rot.Z*1000))% 6283 / 1000.0f));
     }
    }
    x2 -= x1; y2 -= y1;
    // Size in 10-unit cells, rounded half to even: a width of 35 gives 4, a width of 25 gives 2.
    sx = (int)Math.Round(x2 / 10.0f);
    sy = (int)Math.Round(y2 / 10.0f);
    for(int i = 0;i < con.Count;i++)
    {
     // Connectors are moved so the template's lowest corner is the origin, matching the corners
     // used in RotateBuilding.
     con[i] = new Vector3(con[i].X - x1, con[i].Y - y1, con[i].Z);
    }
    
    // x2 and y2 are sizes now, so the centre is taken in the moved bounds, as the connections.
    mx = x2/2;
    my = y2/2;
    
   }
  }
 }

 public class DGComponent
 {
  public int ind;
  public Vector3 trans, rot;
  public int act_anim, anim_time;
  public int sel = -1;
  public string bcname = "";
  public bool def_entry = false;
  public List<int> acc_taken;
  public int pdef1, pdef2, pdef3; 
  public bool vis_start = true;    // Startup visible
  public bool visible = true;      // currently visible
  public int variation = 0;
  public List<Vector3> acc_point = new List<Vector3>();
  public int improv = 0;
  public bool rem_wall = false;
  
  public DGComponent(){}
  public DGComponent(BinaryReader r){Load(r);}
  
  /// <summary>
  /// Keeps only ind, trans, rot and rem_wall; the other reads just move the stream forward. The
  /// leading string is discarded, not stored in bcname.
  /// </summary>
  public void Load(BinaryReader r)
  {
   int len;
   r.ReadString();
   ind = r.ReadInt32();
   trans = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
   rot = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
   len = r.ReadInt32(); for(int i = 0;i < len;i++) r.ReadInt32();
   r.ReadInt32();
   r.ReadBoolean();
   r.ReadInt32();
   rem_wall = r.ReadBoolean();
   len = r.ReadInt32();
   for(int i = 0;i < len;i++)
   {
    r.ReadSingle(); r.ReadSingle(); r.ReadSingle();
   }
   r.ReadBoolean();  r.ReadBoolean();  r.ReadBoolean();
   r.ReadInt32();  r.ReadInt32();  r.ReadInt32();
  }
  
  /// <summary>
  /// Writes in the same order that Load reads, so Load can read this output.
  /// </summary>
  public void Save(BinaryWriter w)
  {
   w.Write(bcname);
   w.Write(ind);
   w.Write(trans.X);  w.Write(trans.Y);  w.Write(trans.Z);
   w.Write(rot.X);  w.Write(rot.Y);  w.Write(rot.Z);
   // The count 3 followed by pdef1..pdef3 forms the int list that Load skips.
   w.Write(3);
   w.Write(pdef1);  w.Write(pdef2);  w.Write(pdef3);
   w.Write(variation);
   w.Write(vis_start);
   w.Write(improv);
   w.Write(rem_wall);
   w.Write(acc_point.Count);
   for(int i = 0;i < acc_point.Count;i++)
   {
    w.Write(acc_point[i].X);
    w.Write(acc_point[i].Y);
    w.Write(acc_point[i].Z);
   }
   w.Write(false); w.Write(false); w.Write(false);
   w.Write(0); w.Write(0); w.Write(0);
  }




 }
 #endregion

}
