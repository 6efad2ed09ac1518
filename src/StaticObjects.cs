/*
 * Holds the static scene of one location and carries it through loading, placement, drawing and
 * saved progress. A map comes in through LoadMap (which fills the build list that LoadBuild reads
 * one building at a time), LoadMap2 (everything in one file) or GenerateMap followed by
 * CompleteDG, and each of these first empties the shared lists. Components in bc refer to
 * component types in ci, whose models are shared and switched between appearance variations as
 * each component is drawn. Visible components are stamped onto the grid be, which CheckVisibility
 * reads for line of sight. ApplyMapMods recomputes visibility and variations from improvements and
 * var_mod, and runs again after ChangeVariation and LoadProgress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using DirXObjects;
using System.Drawing;

namespace RPGView
{
    /// <summary>
    /// One instance holds one location at a time; every map load replaces the previous contents,
    /// while ci, gtex and gtex_name persist and keep growing across loads.
    /// </summary>
    public class StaticObjects
    {
        ServiceCollection sc = new ServiceCollection();

        /// <summary>
        /// Component types, loaded once by InitBComponents. bc entries, grid cells and clutter
        /// lists hold indices into this list, and each entry's model and current variation are
        /// shared by every component of that type.
        /// </summary>
        public List<ComponentInfo> ci; // стоковая инфо
        /// <summary>
        /// Placed components of the current map. Their indices are also stored in be cells,
        /// def_entry and bc_highlight, so removing an entry shifts those references.
        /// </summary>
        public List<BComponent> bc;
        /// <summary>
        /// Grid cells per world unit: world X and Y times this give the be indices, and the grid is
        /// size_x*bp_sampling by size_y*bp_sampling cells. At 1 there is one cell per unit.
        /// </summary>
        public double bp_sampling = 1;
        /// <summary>
        /// Blueprint grid indexed be[x][y], rebuilt by every map load. PutOnBE marks cells, and
        /// CheckVisibility treats obst == 1 as blocking.
        /// </summary>
        public List<List<BlueprintElement>> be;
        /// <summary>
        /// Index into bc of the default entry, or -1. LoadBuild shifts a building's own entry by
        /// the first bc index that the building uses.
        /// </summary>
        public int def_entry = -1;
        public int size_x, size_y; // размеры локации
        public int lighting, combat, // основное освещение, числа карт
            map_ind, lr, lg, lb; // индекс текущей карты в каталоге структур
        public string uresp_data; // адрес пользовательского ресурса
        public string map_name; // название карты
        public List<ERectangle> room = new List<ERectangle>(); // помещение (прямоугольные)
        public List<ECircle> door = new List<ECircle>(); // круглые дверные проемы
        public List<GroundData> gd; // поверхности
        public List<GroundData2> gd2 = new List<GroundData2>(); // пол комнат и уровни высот
        public List<int> room_type = new List<int>(); // какого типа комната
        public List<int> room_reserv = new List<int>(); // комнаты, зарезервированные для особых объектов
        public int open_from, open_to; // если >0, то локация доступна только в определенное время
        public List<MapMusic> music = new List<MapMusic>();
        /// <summary>
        /// Index into bc of the one component DrawBuild draws with Draw(0) instead of Draw(-1); -1
        /// matches no component.
        /// </summary>
        public int bc_highlight = -1; // подсвеченный изометрический компонент
        public int restriction;
        /// <summary>
        /// Kept parallel with gtex_name: a texture's index here equals its name's index there.
        /// LoadBuild appends to both together, so each name is loaded only once.
        /// </summary>
        public List<Texture> gtex = new List<Texture>(); // текстуры поверхностей
        public List<string> gtex_name = new List<string>(); // названия текстур
        /// <summary>
        /// Pairs of X = a component's pdef1 and Y = the variation to give it. ApplyMapMods applies
        /// them, and SaveProgress and LoadProgress store them.
        /// </summary>
        public List<Point> var_mod = new List<Point>(); // модификаторы вариации внешнего вида
        /// <summary>
        /// One entry per placed building. LoadMap and GenerateMap set its file name, position (txi,
        /// tyi) and turn (rzi), which LoadBuild uses to place that building's contents.
        /// </summary>
        public List<BuildData> build = new List<BuildData>(); // какие строения из каталога где находятся
        public RoomManagement rm = new RoomManagement();
        public List<MapImprov> imp = new List<MapImprov>(); // описания улучшений карт
        /// <summary>
        /// Supplies seeds for per-component animation generators and Spot2Info loading, so each
        /// copy gets its own Random.
        /// </summary>
        public Random ra1 = new Random();
        
        public DungGen dg; // класс генератора подземелья
        public List<ScriptInfo> gen_script = new List<ScriptInfo>(); // скрипты в генераторе уровней

        /// <summary>
        /// Passed to the dungeon generator by GenerateMap; SaveGenData and LoadGenData store and
        /// restore it.
        /// </summary>
        public int gen_seed = 0;
        public int map_version = 0; // 0 для рукотворных карт, 1 для файлов из редактора
        public Skybox sbox; // скайбокс


        /// <summary>
        /// Fixed light direction and horizontal ground plane from which the constructor builds
        /// matShadow once; shadows are flattened along this direction onto the plane.
        /// </summary>
        private Vector4 lightDirection = new Vector4(-25, -15, 80, 0.0f);
        private Plane groundPlane = new Plane(0.0f, 0.0f, 1.0f, 0.15f);
        private Matrix matShadow = new Matrix();

        /// <summary>
        /// Scratch vector used by LoadBuild when it moves access points read from a file.
        /// </summary>
        private Vector3 vpom;

        public List<AutoComp> auc = new List<AutoComp>();
        public int fog_r = 20, fog_g = 40, fog_b = 50;
        /// <summary>
        /// Next free bc index. LoadBuild places a building's components from here and then advances
        /// it, and map loads reset it to 0.
        /// </summary>
        public int last_bc_ind =0;

        public TimeClock time = new TimeClock();

        /// <summary>
        /// Leaves ci, bc, be, gd, dg and sbox null; only the constructor below creates them.
        /// </summary>
        public StaticObjects()
        {
        }

        /// <summary>
        /// Loads the component types first. InitBComponents opens cp_comp.dat with FileMode.Open,
        /// so a missing file throws here. The improvement and auto-component lists from sresp_data
        /// are optional, and absent files leave them empty. The dungeon generator is given the user
        /// builds folder.
        /// </summary>
        public StaticObjects(Device device, string uresp_data, string sresp_data)
        {
            this.uresp_data = uresp_data;
            ci = new List<ComponentInfo>();
            bc = new List<BComponent>();
            be = new List<List<BlueprintElement>>();
            
            InitBComponents(device);
            gd = new List<GroundData>();

            room_type = new List<int>();
            room_reserv = new List<int>();

            int pom;
            // Layout: an Int32 count followed by that many MapImprov records, each of which reads
            // itself.
            if (File.Exists(sresp_data+"files\\improvs.dat"))
            {
                using (FileStream fs = new FileStream(sresp_data+"files\\improvs.dat", FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r = new BinaryReader(fs))
                    {
                        pom = r.ReadInt32();
                        imp.Clear();
                        for (int i = 0; i < pom; i++)
                        {
                            imp.Add(new MapImprov());
                            imp[i].Load(r);
                        }
                    }
                    fs.Close();
                }
            }

            if (File.Exists(sresp_data+"files\\autocomp.dat"))
            {
                using (FileStream fs = new FileStream(sresp_data + "files\\autocomp.dat", FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r = new BinaryReader(fs))
                    {
                        pom = r.ReadInt32();
                        for (int i = 0; i < pom; i++)
                        {
                            auc.Add(new AutoComp());
                            auc[i].Load(r);
                        }
                    }
                    fs.Close();
                }
            }

            dg = new DungGen(uresp_data + "builds");
            

            // Compute the matrix to squash the object onto our “ground” plane.
            matShadow.Shadow(lightDirection, groundPlane);
            sbox = new Skybox(device, uresp_data);
        }

        /// <summary>
        /// Reads the hand-made map format: grid size, header values, building list, rooms, doors,
        /// light colour, and optional skybox and fog. It creates no components: bc is emptied and
        /// last_bc_ind reset, so LoadBuild, reading the build list filled here, numbers components
        /// from 0. Fields are read in file order, so that order must be kept. The method ends with
        /// map_version 0 and no default entry.
        /// </summary>
        public void LoadMap(Device device, string fname, int map_index)
        {
            int pom2, pom3;
            float ppx1, ppx2, ppy1, ppy2;
            string pom;
            using (FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader r = new BinaryReader(fs))
                {
                    // Ground surfaces are disposed before the list is emptied, so that the
                    // resources they hold are released.
                    for (int i = 0; i < gd.Count; i++)
                        gd[i].Dispose();
                    gd.Clear();
                    
                    for (int i = 0; i < gd2.Count; i++)
                        gd2[i].Dispose();
                    gd2.Clear();

                    room.Clear();
                    door.Clear();
                    room_type.Clear();
                    room_reserv.Clear();
                    build.Clear();
                    bc.Clear();
                    last_bc_ind = 0;

                    be.Clear();
                    // The file stores height before width.
                    size_y = r.ReadInt32();
                    size_x = r.ReadInt32();

                    // Builds be[x][y] with x from 0 to size_x*bp_sampling-1. For size_x 40 and
                    // size_y 30 at sampling 1, this gives 40 columns of 30 cells.
                    for (int i = 0; i < size_x*bp_sampling; i++)
                    {
                        be.Add(new List<BlueprintElement>());
                        for (int j = 0; j < size_y*bp_sampling; j++)
                            be[be.Count - 1].Add(new BlueprintElement(-1, 0, 0));
                    }

                    map_name = r.ReadString();
                    lighting = r.ReadInt32();
                    open_from = r.ReadInt32();
                    open_to = r.ReadInt32();

                    restriction = r.ReadInt32();

                    combat = r.ReadInt32();
                    // Two stored Int32 values are skipped.
                    r.ReadInt32(); r.ReadInt32();

                    // Each building record holds a file name, X, Y, turn, a room type and three
                    // skipped Int32 values. room_reserv gets -1 for every building, which keeps it
                    // the same length as room_type and build.
                    pom2 = r.ReadInt32();
                    for (int i = 0; i < pom2; i++)
                    {
                        pom = r.ReadString();
                        build.Add(new BuildData(pom));
                        build[build.Count - 1].txi = r.ReadSingle();
                        build[build.Count - 1].tyi = r.ReadSingle();
                        build[build.Count - 1].rzi = r.ReadSingle();
                        
                        room_type.Add(r.ReadInt32());
                        r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
                        room_reserv.Add(-1);
                    }

                    pom2 = r.ReadInt32();
                    room = new List<ERectangle>();
                    for (int i = 0; i < pom2; i++)
                    {
                        // Each rectangle corner is stored y before x. The name comes first, then
                        // the list of connection indices, then three skipped Int32 values.
                        pom = r.ReadString();
                        ppy1 = r.ReadSingle(); // z metody pouziti - vymeni sa
                        ppx1 = r.ReadSingle();
                        ppy2 = r.ReadSingle();
                        ppx2 = r.ReadSingle();
                        room.Add(new ERectangle(ppx1, ppy1, ppx2, ppy2));
                        room[room.Count - 1].name = pom;
                        pom3 = r.ReadInt32();
                        for (int j = 0; j < pom3; j++)
                            room[room.Count - 1].con.Add(r.ReadInt32());

                        r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
                    }

                    pom2 = r.ReadInt32();
                    door = new List<ECircle>();
                    for (int i = 0; i < pom2; i++)
                    {
                        // A door is stored as y, then x, then radius.
                        ppy1 = r.ReadSingle();
                        ppx1 = r.ReadSingle();
                        ppx2 = r.ReadSingle();
                        door.Add(new ECircle(ppx1, ppy1, ppx2));

                        pom3 = r.ReadInt32();
                        for (int j = 0; j < pom3; j++)
                            door[door.Count - 1].con.Add(r.ReadInt32());

                        r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
                    }

                    lr = r.ReadInt32();
                    lg = r.ReadInt32();
                    lb = r.ReadInt32();

                    // Skybox flag: 1 means ten parameters plus one skipped Int32 follow. Any other
                    // value leaves the skybox with no image (-1), no tile prefix and no clutter
                    // set.
                    pom2 = r.ReadInt32();
                    sbox.sb_img1 = -1;
                    sbox.tile_prefix = "";
                    sbox.cset = 0;
                    if (pom2 == 1)
                    {
                        sbox.sb_img1 = r.ReadInt32();
                        sbox.tile_prefix = r.ReadString(); 
                        sbox.diameter = r.ReadInt32();
                        sbox.height = r.ReadInt32();
                        sbox.rough = r.ReadInt32();
                        sbox.cr = r.ReadInt32();
                        sbox.cg = r.ReadInt32();
                        sbox.cb = r.ReadInt32();
                        sbox.cset = r.ReadInt32();
                        sbox.dens = r.ReadInt32();
                        r.ReadInt32();
                    }

                    // Fog flag: 1 reads the colour. Otherwise the field initialisers' default is
                    // restored, so a previous map's fog does not carry over.
                    pom2 = r.ReadInt32();
                    if (pom2 == 1)
                    {
                        fog_r = r.ReadInt32();
                        fog_g = r.ReadInt32();
                        fog_b = r.ReadInt32();
                    }
                    else
                    {
                        fog_r = 20;
                        fog_g = 40;
                        fog_b = 50;
                    }
                    r.ReadInt32();//mapmusic
                }
                fs.Close();
            }

            // The skybox centre is the mean of all room corner X and Y values: rooms spanning x
            // 0–10 and 20–30 give offx (0+10+20+30)/4 = 15. With no rooms it stays 0, and the
            // division is skipped.
            sbox.offx = 0;
            sbox.offy = 0;
            if (room.Count > 0)
            {
                for (int i = 0; i < room.Count; i++)
                {
                    sbox.offx += room[i].x1;
                    sbox.offx += room[i].x2;
                    sbox.offy += room[i].y1;
                    sbox.offy += room[i].y2;
                }
                sbox.offx /= room.Count * 2;
                sbox.offy /= room.Count * 2;
            }

            sbox.CreateSkyBox(device);
            sbox.CreateGround(device);
            
            // Builds the clutter table for the skybox's set. cset is stored one higher than the
            // values in ComponentInfo.cset, and 0 means none. Each matching entry adds the
            // component index and its probability, and csum totals them; a component that lists
            // the set twice is added twice.
            sbox.clutter_set.Clear();
            sbox.clutter_prob.Clear();
            sbox.csum = 0;
            for (int i = 0; i < ci.Count; i++)
                if (sbox.cset > 0 && ci[i].cset.Contains(sbox.cset - 1))
                    for (int j = 0; j < ci[i].cset.Count; j++)
                        if (ci[i].cset[j] == sbox.cset - 1)
                        {
                            sbox.clutter_set.Add(i);
                            sbox.clutter_prob.Add(ci[i].cprob[j]);
                            sbox.csum += ci[i].cprob[j];
                        }


            map_ind = map_index;
            def_entry = -1;
            map_version = 0;            
        }

        /// <summary>
        /// Reads the editor map format, in which components, rooms, doors, floor pieces and music
        /// all sit in one file, then derives the grid size from the rooms. A missing file leaves
        /// everything empty and gives a 20 by 20 grid. Components are not stamped on the grid here;
        /// ApplyMapMods places those whose vis_start is set through ShowBC.
        /// </summary>
        public void LoadMap2(Device device, string fname, int map_index)
        {
            last_bc_ind = 0;
            bc = new List<BComponent>();
            int bcc;
            float pmx1, pmy1, pmx2, pmy2;
            for (int i = 0; i < gd.Count; i++)
                gd[i].Dispose();
            gd.Clear();

            for (int i = 0; i < gd2.Count; i++)
                gd2[i].Dispose();
            gd2.Clear();

            room.Clear();
            door.Clear();
            room_type.Clear();
            room_reserv.Clear();
            build.Clear();
            be.Clear();

            // The old ground mesh is hidden and released, and this method creates no new one.
            sbox.ground_vis = false;
            if (sbox.ground != null)
                sbox.ground.Dispose();
            // No scenery clutter is kept from an old-format map.
            sbox.tile_prefix = "";
            sbox.clutter_set.Clear();

            if (File.Exists(fname))
            {
                using (FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r = new BinaryReader(fs))
                    {
                        map_name = r.ReadString();
                        restriction = r.ReadInt32();
                        open_from = r.ReadInt32();
                        open_to = r.ReadInt32();

                        lighting = r.ReadInt32();
                        lr = r.ReadInt32(); lg = r.ReadInt32(); lb = r.ReadInt32();
                        fog_r = r.ReadInt32();
                        fog_g = r.ReadInt32();
                        fog_b = r.ReadInt32();

                        r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); //fogstart, end, combat, combat_where

                        sbox.sb_img1 = r.ReadInt32(); sbox.sb_img2 = r.ReadInt32(); sbox.sb_img3 = r.ReadInt32();
                        sbox.height = r.ReadInt32(); sbox.diameter = r.ReadInt32();
                        sbox.cr = r.ReadInt32(); sbox.cg = r.ReadInt32(); sbox.cb = r.ReadInt32(); //clutter
                        
                        r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); //time 

                        // For each component, the first animation of its type (first actor of the
                        // first spot) is copied into it with its own Random, so copies are not
                        // driven by one generator. The type's var_max is raised to the highest
                        // variation seen.
                        bcc = r.ReadInt32();
                        bc.Clear();
                        for (int i = 0; i < bcc; i++)
                        {
                            if (i >= bc.Count)
                                bc.Add(new BComponent());

                            bc[i].Load(r);
                            last_bc_ind++;
                            if (ci[bc[i].ci_ind].spot2.Count > 0)
                            {
                                bc[i].has_anim = true;
                                bc[i].anim.Copy(ci[bc[i].ci_ind].spot2[0].actor[0].anim);
                                bc[i].anim.ra1 = new Random(ra1.Next(1000000));
                            }
                            else bc[i].has_anim = false;

                            if (bc[i].variation > ci[bc[i].ci_ind].var_max)
                                ci[bc[i].ci_ind].var_max = bc[i].variation;
                        }
                        
                        def_entry = r.ReadInt32(); // zakladni vchod

                        r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); // ambient

                        bcc = r.ReadInt32();
                        room.Clear();
                        for (int i = 0; i < bcc; i++)
                        {
                            room.Add(new ERectangle());
                            room[i].Load(r);
                        }

                        bcc = r.ReadInt32();
                        door.Clear();
                        for (int i = 0; i < bcc; i++)
                        {
                            door.Add(new ECircle());
                            door[i].Load(r);
                        }

                        // Floor pieces are given the shared texture lists gtex and gtex_name.
                        bcc = r.ReadInt32();
                        gd2.Clear();
                        for (int i = 0; i < bcc; i++)
                        {
                            gd2.Add(new GroundData2(device, uresp_data, gtex));
                            gd2[i].Load(r, gtex_name);
                        }

                        bcc = r.ReadInt32();
                        music.Clear();
                        for (int i = 0; i < bcc; i++)
                        {
                            music.Add(new MapMusic(r));
                        }


                        r.ReadInt32(); // tweak
                        r.ReadInt32(); // viz
                        r.ReadInt32(); // labss
                        r.ReadInt32(); // conv
                        r.ReadInt32(); // dend
                    }
                    fs.Close();
                }
            }


            // urci hranice locacie
            pmx1 = 0;
            // The bounds start from the box 0..10, so that box is always included. They grow to
            // take in each room and then get a margin of 5. Rooms spanning x -20..30 give pmx1
            // -25, pmx2 35 and size_x 60; with no rooms the size is 20 by 20.
            pmy1 = 0;
            pmx2 = 10;
            pmy2 = 10;
            for (int i = 0; i < room.Count; i++)
            {
                if (room[i].x1 < pmx1) pmx1 = room[i].x1;
                if (room[i].y1 < pmy1) pmy1 = room[i].y1;
                if (room[i].x2 > pmx2) pmx2 = room[i].x2;
                if (room[i].y2 > pmy2) pmy2 = room[i].y2;
            }
            pmx1 -= 5;
            pmy1 -= 5;
            pmx2 += 5;
            pmy2 += 5;

            size_x = (int)(pmx2 - pmx1);
            size_y = (int)(pmy2 - pmy1);


            // Same grid layout as in LoadMap, sized from the bounds above.
            for (int i = 0; i < size_x*bp_sampling; i++)
            {
                be.Add(new List<BlueprintElement>());
                for (int j = 0; j < size_y*bp_sampling; j++)
                    be[be.Count - 1].Add(new BlueprintElement(-1, 0, 0));
            }


            map_ind = map_index;
            map_version = 1;

            // Clutter is generated for each floor piece with a clutter type. Every position within
            // 5 units of any room rectangle is then dropped together with its entry in clut_ci,
            // and k-- keeps the loop on the item that slid into the freed slot.
            sbox.CreateSkyBox(device);
            for (int i = 0; i < gd2.Count; i++)
                if (gd2[i].clut_type > 0)
                {
                    gd2[i].CreateClutter(ci);
                    for (int j = 0; j < room.Count; j++)
                        for (int k = 0; k < gd2[i].clut_pos.Count; k++)
                            if (gd2[i].clut_pos[k].X > room[j].x1 - 5 && gd2[i].clut_pos[k].Y > room[j].y1 - 5 && gd2[i].clut_pos[k].X < room[j].x2 + 5 && gd2[i].clut_pos[k].Y < room[j].y2 + 5)
                            {
                                gd2[i].clut_pos.RemoveAt(k);
                                gd2[i].clut_ci.RemoveAt(k);
                                k--;
                            }
                }
        }

        /// <summary>
        /// Clears the current map the way the loaders do, runs the dungeon generator with bset,
        /// depth and gen_seed, and turns each placed piece into a build entry with its X, Y and
        /// turn. The grid size is the generator's size plus 1 on each axis. No components are
        /// placed here: LoadBuild reads the build entries, and CompleteDG then prunes and finishes
        /// the components they produce. The result has map_ind -1 and lighting 0.
        /// </summary>
        public void GenerateMap(Device device, string bset, int depth)
        {
            for (int i = 0; i < gd.Count; i++)
                gd[i].Dispose();
            gd.Clear();

            for (int i = 0; i < gd2.Count; i++)
                gd2[i].Dispose();
            gd2.Clear();

            room.Clear();
            door.Clear();
            room_type.Clear();
            room_reserv.Clear();
            build.Clear();
            be.Clear();
            bc.Clear();
            last_bc_ind = 0;
            def_entry = -1;

            sbox.ground_vis = false;
            if (sbox.ground != null)
                sbox.ground.Dispose();
            // A generated map has no scenery clutter; none is kept from the map before.
            sbox.tile_prefix = "";
            sbox.clutter_set.Clear();

            dg.GetBuilds(bset);
            dg.Generate(depth, 50, gen_seed);
            for (int i = 0; i < dg.mb.Count; i++)
            {
                // The generator's file name is cut to a bare name by removing resp_dir and .bui;
                // LoadBuild adds the builds folder and .bui back.
                build.Add(new BuildData(dg.bui[dg.mb[i].ind].fname.Replace(dg.resp_dir,"").Replace(".bui","")));
                build[i].txi = dg.mb[i].MX;
                build[i].tyi = dg.mb[i].MY;
                build[i].rzi = dg.mb[i].rot;
            }
            size_y = (int)dg.size_y + 1;
            size_x = (int)dg.size_x + 1;

            for (int i = 0; i < size_x*bp_sampling; i++)
            {
                be.Add(new List<BlueprintElement>());
                for (int j = 0; j < size_y*bp_sampling; j++)
                    be[be.Count - 1].Add(new BlueprintElement(-1, 0, 0));
            }

            room = new List<ERectangle>();
            door = new List<ECircle>();

            map_ind = -1;
            lighting = 0;
            map_name = "Dungeon";
        }
        /// <summary>
        /// Removes two kinds of component: any within Manhattan distance 1 of a connected generator
        /// point in dg.dgc, and any visible one whose type matches another visible one within
        /// distance 1. For such a pair, the lower index is removed when the loop reaches it, so the
        /// other is left with no partner and stays. Then the grid is refilled, doors are added, and
        /// a type 45 component is appended before FinishStructure links rooms and doors.
        /// </summary>
        public void CompleteDG()
        {
            bool pass;
            for (int i = 0; i < bc.Count; i++)
            {
                pass = false;
                for (int j = 0; j < dg.dgc.Count; j++)
                    if (dg.dgc[j].connect && System.Math.Abs(dg.dgc[j].px - bc[i].trans.X) + System.Math.Abs(dg.dgc[j].py - bc[i].trans.Y) < 1)
                        pass = true;
                for (int j = 0; j < bc.Count; j++)
                    if (i != j && bc[i].ci_ind == bc[j].ci_ind && bc[i].visible && bc[j].visible && System.Math.Abs(bc[j].trans.X - bc[i].trans.X) + System.Math.Abs(bc[j].trans.Y - bc[i].trans.Y) < 1)
                        pass = true;
                 if (pass)
                 {
                     bc.RemoveAt(i);
                     // The default entry follows its component, and is lost with it.
                     if (def_entry == i) def_entry = -1;
                     else if (def_entry > i) def_entry--;
                     // i-- revisits the slot that the next component moved into.
                     i--;
                 }
            }
            // The buildings were put on the grid before the removals, so it is filled again from
            // the components left: each cell names its own component and removed ones block nothing.
            for (int x = 0; x < be.Count; x++)
                for (int y = 0; y < be[x].Count; y++)
                    be[x][y] = new BlueprintElement(-1, 0, 0);
            for (int i = 0; i < bc.Count; i++)
                if (bc[i].visible)
                    PutOnBE(i);

            // Each connected point from index 1 on becomes a door of radius 5; point 0 is skipped
            // even when it is connected.
            for (int i = 1; i < dg.dgc.Count; i++)
                if (dg.dgc[i].connect)
                {
                    door.Add(new ECircle(dg.dgc[i].px,dg.dgc[i].py,5));
                }
            // Passing bc.Count makes AddBComponent append, so the new component is the last entry,
            // which the next line marks.
            AddBComponent(45, bc.Count, new Vector3(dg.off_x - 8, dg.off_y, 0), new Vector3(0, 0, 0));
            bc[bc.Count - 1].pdef2 = 4; // schodisko
            FinishStructure();


        }



        /// <summary>
        /// Advances every component by step, whether it is visible or not.
        /// </summary>
        public void Tick(int step)
        {
            for (int i = 0; i < bc.Count; i++)
                bc[i].Tick(step);
        }

        /// <summary>
        /// Tests the component's position against every room and keeps the last room that contains
        /// it, so with overlapping rooms the highest index wins; returns -1 when none does.
        /// </summary>
        public int GetRoom(int bc_ind)
        {
            int pom = -1;
            for (int i = 0; i < room.Count; i++)
                if (room[i].InRoom(bc[bc_ind].trans))
                    pom = i;
            return pom;
        }


        #region rendering
        /// <summary>
        /// Shadow pass. Opaque floors and ground are drawn with black fog. Then every visible
        /// non-wall component within 150 units of ppos is flattened by matShadow and drawn with the
        /// depth buffer off. The map's fog colour is restored at the end.
        /// </summary>
        public void DrawShadows(Device device, Vector3 ppos)
        {
            device.RenderState.FogColor = Color.FromArgb(0, 0, 0);
            device.Transform.World = Matrix.Identity;
            for (int i = 0; i < gd.Count; i++)
                if (gd[i].visible)
                    gd[i].Draw(device,gtex);

            // Only fully opaque floor pieces (alpha 255) are drawn here; DrawAlphaGround draws the
            // rest.
            for (int i = 0; i < gd2.Count; i++)
                if (gd2[i].visible && gd2[i].mat.Diffuse.A == 255)
                    gd2[i].Draw();

            for (int i = 0; i < bc.Count; i++)
                if (bc[i].visible && (bc[i].trans - ppos).Length() < 150 && !ci[bc[i].ci_ind].is_wall)
                {
                    device.Transform.World =
                        Matrix.RotationZ(bc[i].rot.Z) * Matrix.RotationY(bc[i].rot.Y) * Matrix.RotationX(bc[i].rot.X) *
                        Matrix.Translation(bc[i].trans);
                    // The model is shared by every component of a type, so its mesh set is
                    // switched only when this component's variation differs from the one last set;
                    // ci[].variation records that.
                    if (bc[i].variation != ci[bc[i].ci_ind].variation)
                    {
                        ci[bc[i].ci_ind].mod.InitMeshSet(bc[i].variation, 3);
                        ci[bc[i].ci_ind].variation = bc[i].variation;
                    }
                    // The component's own world matrix comes first, then the flattening
                    // projection, then a lift by its trans.Z.
                    device.Transform.World *= matShadow * Matrix.Translation(new Vector3(0,0,bc[i].trans.Z));
                    device.RenderState.ZBufferEnable = false;
                    ci[bc[i].ci_ind].mod.Draw(2);
                    device.RenderState.ZBufferEnable = true;
                }
                device.RenderState.FogColor = Color.FromArgb(fog_r,fog_g,fog_b);
        }

        /// <summary>
        /// Draws the environment first, then every visible component, setting the shared model to
        /// that component's animation state and variation before each draw.
        /// </summary>
        public void DrawBuild(Device device, Vector3 ppos)
        {
            DrawEnvironment(device, ppos);

            for (int i = 0; i < bc.Count; i++)
                if (bc[i].visible)
                {
                    if (bc[i].has_anim)
                    {
                        // Animated components share one model, so each passes its own anim object
                        // to the model before it is drawn.
                        ci[bc[i].ci_ind].mod.anim = bc[i].anim;
                        ci[bc[i].ci_ind].mod.Tick(0);
                    }
                    device.Transform.World = 
                        Matrix.RotationZ(bc[i].rot.Z) * Matrix.RotationY(bc[i].rot.Y) * Matrix.RotationX(bc[i].rot.X) *
                        Matrix.Translation(bc[i].trans);
                    if (bc[i].variation != ci[bc[i].ci_ind].variation)
                    {
                        ci[bc[i].ci_ind].mod.InitMeshSet(bc[i].variation, 3);
                        ci[bc[i].ci_ind].variation = bc[i].variation;
                    }

                    if(i==bc_highlight)
                        ci[bc[i].ci_ind].mod.Draw(0);
                    else
                        ci[bc[i].ci_ind].mod.Draw(-1);
                }

        }

        /// <summary>
        /// Second floor pass, for translucent pieces (alpha below 255), drawn with black fog and
        /// the identity world matrix like the opaque pass in DrawShadows.
        /// </summary>
        public void DrawAlphaGround(Device device)
        {
            device.RenderState.FogColor = Color.FromArgb(0, 0, 0);
            device.Transform.World = Matrix.Identity;
            for (int i = 0; i < gd2.Count; i++)
                if (gd2[i].visible && gd2[i].mat.Diffuse.A != 255)
                    gd2[i].Draw();
            device.RenderState.FogColor = Color.FromArgb(fog_r, fog_g, fog_b);
        }

        /// <summary>
        /// Draws the skybox, then random clutter around the skybox centre, then the fixed clutter
        /// of the floor pieces.
        /// </summary>
        public void DrawEnvironment(Device device, Vector3 ppos)
        {
            sbox.Draw(device, gtex, ppos, lighting, time.p);
            float x, y, rz;
            int pom;
            // Random clutter needs both a clutter table and a tile prefix; LoadMap2 and
            // GenerateMap empty both.
            if (sbox.clutter_set.Count > 0 && sbox.tile_prefix != "")
            {
                bool pass;
                // Makes dens*10 tries per call. Each try picks a position in a square of side
                // 2*diameter centred on (offx, offy) and a whole-degree turn, and is skipped if
                // any ground surface in gd covers that point. With diameter 100, X runs from
                // offx-100 to offx+99.
                for (int i = 0; i < sbox.dens * 10; i++)
                {
                    x = sbox.ra1.Next(sbox.diameter * 2) - sbox.diameter;
                    y = sbox.ra1.Next(sbox.diameter * 2) - sbox.diameter;
                    rz = sbox.ra1.Next(360) / 180f * (float)System.Math.PI;

                    pass = true;
                    for (int j = 0; j < gd.Count; j++)
                        if (gd[j].InGround(new Vector3(sbox.offx + x, sbox.offy + y, 0)))
                            pass = false;

                    if (pass)
                    {
                        device.Transform.World = Matrix.RotationZ(rz) * Matrix.Translation(new Vector3(sbox.offx + x, sbox.offy + y, 0));
                        pom = sbox.GetClutter();
                        // After drawing a random variation the shared mesh is reset to variation
                        // 0, and ci[].variation records it.
                        if (ci[sbox.clutter_set[pom]].var_max != 0) 
                            ci[sbox.clutter_set[pom]].mod.InitMeshSet(sbox.ra1.Next(ci[sbox.clutter_set[pom]].var_max + 1), 3);
                        ci[sbox.clutter_set[pom]].mod.Draw(-1);
                        if (ci[sbox.clutter_set[pom]].var_max != 0) 
                        {
                            ci[sbox.clutter_set[pom]].mod.InitMeshSet(0, 18);
                            ci[sbox.clutter_set[pom]].variation = 0;
                        }
                    }
                }
            }


            for (int i = 0; i < gd2.Count; i++)
                if (gd2[i].clut_type > 0)
                {
                    // Fixed clutter cycles through variations by item index: with var_max 2, items
                    // 0, 1, 2, 3 get variations 0, 1, 2, 0. ci[].variation is updated too, so
                    // later variation checks stay correct. The W component of each position is its
                    // turn about Z.
                    for (int j = 0; j < gd2[i].clut_ci.Count; j++)
                    {
                        device.Transform.World = Matrix.RotationZ(gd2[i].clut_pos[j].W) * Matrix.Translation(new Vector3(gd2[i].clut_pos[j].X, gd2[i].clut_pos[j].Y, gd2[i].clut_pos[j].Z));
                        pom = gd2[i].clut_ci[j];
                        if (ci[pom].var_max != 0)    
                        {
                            ci[pom].mod.InitMeshSet(j % (ci[pom].var_max + 1), 3);
                            ci[pom].variation = j % (ci[pom].var_max + 1);
                        }
                        ci[pom].mod.Draw(-1);
                    }
                }
        }



        #endregion



        /// <summary>
        /// Converts both points to grid cells and samples steps+1 cells evenly along the line, both
        /// ends included; any sampled cell with obst 1 blocks. A point outside the grid, or an
        /// empty grid, gives false. From cell (0,0) to (3,4), the distance is 5 and steps is 6, so
        /// i = 0..6 visits points 0, 1/6 … 1 of the way, the last being (3,4).
        /// </summary>
        public bool CheckVisibility(Vector3 pos1, Vector3 pos2)
        {
            int ix1, iy1, ix2, iy2, steps;
            bool pass = true;
            ix1 = (int)(pos1.X * bp_sampling);
            iy1 = (int)(pos1.Y * bp_sampling);
            ix2 = (int)(pos2.X * bp_sampling);
            iy2 = (int)(pos2.Y * bp_sampling);
            if (ix1 >= 0 && iy1 >= 0 && ix2 >= 0 && iy2 >= 0 &&
                ix1 < be.Count && iy1 < be[0].Count && ix2 < be.Count && iy2 < be[0].Count)
            {
                steps = (int)System.Math.Sqrt(System.Math.Pow(ix2 - ix1, 2) + System.Math.Pow(iy2 - iy1, 2)) + 1;
                for (int i = 0; i < steps+1; i++)
                    if (be[ix1 + (int)((double)i / steps * (ix2 - ix1))][iy1 + (int)((double)i / steps * (iy2 - iy1))].obst == 1)
                        pass = false;
            }
            else
                pass = false;
            return pass;
        }

        /// <summary>
        /// Reads cp_comp.dat: a count, then that many ComponentInfo records. Each model is loaded
        /// from models\furniture under uresp_data. One Spot2Info per anim entry is loaded from the
        /// anims folder with a seed from ra1, so spot2 lines up index for index with anim.
        /// </summary>
        void InitBComponents(Device device)
        {
            int pom;
            using (FileStream fs = new FileStream(uresp_data + "builds\\cp_comp.dat", FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader r = new BinaryReader(fs))
                {
                    pom = r.ReadInt32();
                    for (int i = 0; i < pom; i++)
                    {
                        ci.Add(new ComponentInfo(r));
                        
                        ci[i].mod.from3DFile(device,uresp_data,"models\\furniture\\"+ci[i].mod_f,1.0f,-2,true);


                        ci[i].spot2.Clear();
                        for (int j = 0; j < ci[i].anim.Count; j++)
                        {
                            ci[i].spot2.Add(new Spot2Info());
                            ci[i].spot2[j].Load(uresp_data + "anims\\" + ci[i].anim[j].file, ra1.Next(100000));
                        }
                    }
                }
                fs.Close();
            }
        }

        /// <summary>
        /// Places one building from build[bind]. It reads the building's .bui file, appends its
        /// rooms, writes its components into bc from last_bc_ind on, adds its ground surfaces and
        /// rebuilds the ground meshes. Every position is taken relative to the file's pivot (rx,
        /// ry), turned by rzi and moved to (txi, tyi). A missing .bui file places nothing. Each
        /// call appends a line naming the building to files\log.txt.
        /// </summary>
        public void LoadBuild(Device device, int bind)
        {
            int pom, pom2, pom3, has_info, entry_c, gdc, ind, bcc;
            float ppx, ppy, ppz, rx, ry, rrx, rry, rrz;
            double t, u;
            float offx, offy, offrz; // pro vypocet umisteni zacatku struktury ve svete
            string fname;
            Vector3 ppos;

            using (StreamWriter sw = System.IO.File.AppendText("files\\log.txt"))
            {
                sw.WriteLine(DateTime.Now.Minute + ":" + DateTime.Now.Second + " - data\\builds\\" + build[bind].file_name + ".txt");
            }
            
            fname = uresp_data + "builds\\" + build[bind].file_name + ".bui";
            offx = build[bind].txi;
            offy = build[bind].tyi;
            offrz = build[bind].rzi;

            // First bc index for this building: component k of the file lands at pom + k, reusing
            // an existing slot when bc already reaches that index.
            pom = last_bc_ind;

            if (File.Exists(fname))
            {
                using (FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r = new BinaryReader(fs))
                    {
                        pom2 = r.ReadInt32();
                        rx = r.ReadSingle();
                        ry = r.ReadSingle();

                        entry_c = r.ReadInt32();
                        // The entry index in the file counts from this building's first component,
                        // so it is shifted by pom; -1 keeps any earlier default entry.
                        if (entry_c != -1)
                            def_entry = entry_c + pom;

                        has_info = r.ReadInt32();
                        if (has_info == 1)
                        {
                            build[bind].name = r.ReadString();
                            build[bind].set_nmr = r.ReadInt32();
                            build[bind].role_nmr = r.ReadInt32();
                            build[bind].pos_nmr = r.ReadInt32();
                            r.ReadInt32(); r.ReadInt32(); r.ReadInt32();

                            pom3 = r.ReadInt32();
                            build[bind].rd.Clear();
                            for (int i = 0; i < pom3; i++)
                            {
                                build[bind].rd.Add(new ERectangle());
                                build[bind].rd[i].type = r.ReadInt32();
                                build[bind].rd[i].x1 = r.ReadSingle();
                                build[bind].rd[i].y1 = r.ReadSingle();
                                build[bind].rd[i].x2 = r.ReadSingle();
                                build[bind].rd[i].y2 = r.ReadSingle();
                                build[bind].rd[i].FindMiddle();
                            }
                            // The room rectangles are moved into world space and appended to the
                            // map's rooms, so rooms from all buildings accumulate in load order.
                            build[bind].TransformRD(rx, ry, offx, offy, offrz);
                            for (int i = 0; i < build[bind].rd.Count; i++)
                            {
                                room.Add(build[bind].rd[i]);
                            }
                        }

                        r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); //time start
                        r.ReadInt32(); r.ReadInt32();

                        for (int i = pom; i < pom + pom2; i++) // nacitaj model
                        {
                            fname = r.ReadString();
                            entry_c = r.ReadInt32();
                            ppx = r.ReadSingle();
                            ppy = r.ReadSingle();
                            ppz = r.ReadSingle();

                            rrx = r.ReadSingle();
                            rry = r.ReadSingle();
                            rrz = r.ReadSingle();


                            // Turn about the pivot in polar form. With pivot (0,0), point (10,0),
                            // rzi π/2 and position (100,50): t is 10 and u is π/2, giving (0,10)
                            // and then (100,60). The component's Z turn also gets rzi added.
                            ppx -= rx;
                            ppy -= ry;
                            t = System.Math.Sqrt(ppx * ppx + ppy * ppy);
                            u = System.Math.Atan2(ppy, ppx);
                            u += offrz;

                            ppx = (float)(t * System.Math.Cos(u));
                            ppy = (float)(t * System.Math.Sin(u));

                            ppx += offx;
                            ppy += offy;
                            rrz += offrz;



                            if (i >= bc.Count)
                            {
                                bc.Add(new BComponent());
                            }
                                
                            

                            bc[i].ci_ind = entry_c;
                            bc[i].trans = new Vector3(ppx, ppy, ppz);
                            bc[i].rot = new Vector3(rrx, rry, rrz);

                            //acc point
                            bc[i].acc_point.Clear();
                            // Access points start from the model's own, moved by the component's
                            // rotation and position and flattened to Z 0. ac_res is reset to -1.
                            bc[i].ac_res = -1;
                            for (int j = 0; j < ci[entry_c].acc_point.Count; j++)
                            {
                                ppos = ci[entry_c].acc_point[j];
                                ppos.TransformCoordinate(
                                Matrix.RotationZ(bc[i].rot.Z) * Matrix.RotationY(bc[i].rot.Y) * Matrix.RotationX(bc[i].rot.X) *
                                Matrix.Translation(bc[i].trans));
                                ppos.Z = 0;
                                bc[i].acc_point.Add(ppos);
                            }

                            r.ReadInt32();

                            bc[i].build_ind = bind;

                            bc[i].pdef1 = r.ReadInt32(); bc[i].pdef2 = r.ReadInt32(); bc[i].pdef3 = r.ReadInt32();
                            bc[i].variation = r.ReadInt32();
                            bc[i].vis_start = r.ReadBoolean();
                            bc[i].improv = r.ReadInt32();
                            bc[i].rem_wall = r.ReadBoolean();
                            
                            if (bc[i].variation > ci[entry_c].var_max)
                                ci[entry_c].var_max = bc[i].variation;

                            // The file can override access points. Each of the first
                            // acc_point.Count stored points is moved about the pivot and turned by
                            // rzi, keeping its Z. Any extra points are read and dropped.
                            bcc = r.ReadInt32();
                            for (int j = 0; j < bcc; j++)
                            {
                                if (j < bc[i].acc_point.Count)
                                {
                                    vpom =
                                        new Vector3(r.ReadSingle() - rx, r.ReadSingle() - ry, r.ReadSingle());
                                    vpom.TransformCoordinate(Matrix.RotationZ(offrz));
                                    bc[i].acc_point[j] = new Vector3(vpom.X + offx, vpom.Y + offy, vpom.Z);
                                }
                                else
                                {
                                    r.ReadSingle(); r.ReadSingle(); r.ReadSingle();
                                }
                            }
                            // Three Booleans and three Int32 values per component are skipped.
                            r.ReadBoolean();r.ReadBoolean();r.ReadBoolean();
                            r.ReadInt32();r.ReadInt32();r.ReadInt32();

                            // A component starts visible only if vis_start is set, and only
                            // visible components are stamped on the grid.
                            bc[i].visible = bc[i].vis_start;
                            if (bc[i].visible)
                                PutOnBE(i);
                        }

                        // The next building starts after this one's components.
                        last_bc_ind = pom + pom2;

                        pom2 = r.ReadInt32();
                        for (int i = 0; i < pom2; i++)
                        {
                            gd.Add(new GroundData(uresp_data));
                            gdc = gd.Count - 1;
                            // Placed about the building's pivot, as its components are.
                            gd[gdc].Load(device, r, offx, offy, rx, ry, offrz);
                            // Each texture name is matched against the shared list. A name not yet
                            // present is loaded with its stored size and appended to gtex and
                            // gtex_name together, so tex_ind always indexes gtex.
                            gd[gdc].tex_ind.Clear();
                            for (int j = 0; j < gd[gdc].tex_name.Count; j++)
                            {
                                ind = -1;
                                for (int k = 0; k < gtex_name.Count; k++)
                                    if (gtex_name[k] == gd[gdc].tex_name[j])
                                    {
                                        ind = k;
                                        gd[gdc].tex_ind.Add(k);
                                    }
                                if (ind == -1)
                                {
                                    gtex.Add(TextureLoader.FromFile(device, uresp_data + gd[gdc].tex_name[j], gd[gdc].tex_sx[j], gd[gdc].tex_sy[j], 1, Usage.None, Format.A8B8G8R8, Pool.Managed, Filter.None, Filter.None, 0));                    
                                    gtex_name.Add(gd[gdc].tex_name[j]);
                                    gd[gdc].tex_ind.Add(gtex.Count - 1);
                                    
                                }
                            }
                            gd[gdc].tex_name.Clear();
                            gd[gdc].tex_sx.Clear();
                            gd[gdc].tex_sy.Clear();
                        }
                        // Meshes are created for every ground surface, including those of
                        // buildings loaded earlier.
                        for (int i = 0; i < gd.Count; i++)
                        {
                            gd[i].CreateMesh(device);
                        }
                    }
                    fs.Close();
                }
            }

            // With a tile prefix set, the skybox picks its ground textures from the name list as
            // it now stands.
            if (sbox.tile_prefix != "")
                sbox.GetGroundTex(sbox.tile_prefix, gtex_name);


        }

        /// <summary>
        /// A new component is added only if bc_ind is past the end; otherwise the existing slot is
        /// just made visible. Its access points are those of its model, placed with it.
        /// </summary>
        public void AddBComponent(int ci_ind, int bc_ind, Vector3 trans, Vector3 rot)
        {

            if (bc_ind >= bc.Count)
                bc.Add(new BComponent(ci_ind, trans, rot));
            bc[bc_ind].visible = true;
            bc[bc_ind].vis_start = true;
            
            Vector3 ppos;
            
            bc[bc_ind].acc_point.Clear();
            for (int ap = 0; ap < ci[ci_ind].acc_point.Count; ap++)
            {
                ppos = ci[ci_ind].acc_point[ap];
                ppos.TransformCoordinate(
                Matrix.RotationZ(rot.Z) * Matrix.RotationY(rot.Y) * Matrix.RotationX(rot.X) *
                Matrix.Translation(trans));
                ppos.Z = 0;
                
                bc[bc_ind].acc_point.Add(ppos);
            }
        }

        /// <summary>
        /// Stamps a component's footprint onto be. Every covered cell gets the component's type and
        /// index, and obst 1 unless the type has pass 1. The footprint is sampled at 1.5 points per
        /// cell, and each sample is turned by rot.Z and scaled back. Later calls overwrite cells
        /// they share with earlier ones.
        /// </summary>
        public void PutOnBE(int bind)
        {
            int px, py, steps, steps_y, ix, iy;
            double t, u, ppx, ppy;
            double jump_px = 1.5;

            steps = (int)(ci[bc[bind].ci_ind].sx * bp_sampling);
            steps_y = (int)(ci[bc[bind].ci_ind].sy * bp_sampling);
            if (steps < 1) steps = 1;
            if (steps_y < 1) steps_y = 1;
            // Example at sampling 1 with sx 2: steps 2 becomes (int)(3 + 3) = 6, so i runs from -3
            // to 2. With no turn, round(i/1.5) gives cell offsets -2 to 1, which is four cells
            // across.
            steps = (int)(steps*jump_px + 2*jump_px);
            steps_y = (int)(steps_y*jump_px + 2*jump_px);

            ix = (int)System.Math.Round(bc[bind].trans.X*bp_sampling); iy = (int)System.Math.Round(bc[bind].trans.Y*bp_sampling);
            for (int i = -steps/2; i < steps/2; i++)
                for (int j = -steps_y/2; j < steps_y/2; j++)
                {
                    ppx = i;
                    ppy = j;
                    // Atan2(x, y) measures the angle from the Y axis, so Sin gives the X offset
                    // and Cos the Y offset; subtracting rot.Z turns the sample with the component.
                    u = System.Math.Atan2(ppx, ppy) - bc[bind].rot.Z;
                    t = System.Math.Sqrt(ppx * ppx + ppy * ppy);
                    px = ix + (int)System.Math.Round(t * System.Math.Sin(u)/jump_px);
                    py = iy + (int)System.Math.Round(t * System.Math.Cos(u)/jump_px);
                    if (px >= 0 && py >= 0 && px < be.Count && py < be[px].Count)
                    {
                        be[px][py].cind = bc[bind].ci_ind;
                        be[px][py].bcind = bind;
                            be[px][py].obst = 1;
                        if (ci[bc[bind].ci_ind].pass == 1)
                            be[px][py].obst = 0;
                    }

                }
        }

        /// <summary>
        /// Recomputes component visibility from vis_start, then lets every active improvement for
        /// this map hide and show components, ground and floor pieces by improv id. Within one
        /// improvement, show is applied after hide, so show wins; later improvements override
        /// earlier ones. Ground and floor pieces are not reset first, so they keep their visibility
        /// unless an active improvement names them.
        /// </summary>
        public void ApplyMapMods()
        {
            for (int i = 0; i < bc.Count; i++)
            {
                if (bc[i].vis_start)
                    ShowBC(i);
                else HideBC(i);
                for (int j = 0; j < imp.Count; j++)
                    if (imp[j].active && imp[j].map == map_ind)
                    {
                        for (int k = 0; k < imp[j].hide.Count; k++)
                            if (imp[j].hide[k] == bc[i].improv)
                                HideBC(i);
                        
                        for (int k = 0; k < imp[j].show.Count; k++)
                            if (imp[j].show[k] == bc[i].improv)
                                ShowBC(i);
                    }
                
                // A component with pdef3 > 0 and no pdef1 gets pdef1 1000+i, so index 5 gets 1005.
                // var_mod and SaveProgress key on this id.
                if (bc[i].pdef3 > 0 && bc[i].pdef1 <= 0)
                    bc[i].pdef1 = 1000+i;

                // The last var_mod entry matching pdef1 decides the variation.
                for (int j = 0; j < var_mod.Count; j++)
                    if (var_mod[j].X == bc[i].pdef1)
                        bc[i].variation = var_mod[j].Y;
                        
            }

            for (int i = 0; i < gd.Count; i++)
                for (int j = 0; j < imp.Count; j++)
                    if (imp[j].active && imp[j].map == map_ind)
                    {
                        for (int k = 0; k < imp[j].hide.Count; k++)
                            if (imp[j].hide[k] == gd[i].improv)
                                gd[i].visible = false;

                        for (int k = 0; k < imp[j].show.Count; k++)
                            if (imp[j].show[k] == gd[i].improv)
                                gd[i].visible = true;
                    }

            for (int i = 0; i < gd2.Count; i++)
                for (int j = 0; j < imp.Count; j++)
                    if (imp[j].active && imp[j].map == map_ind)
                    {
                        for (int k = 0; k < imp[j].hide.Count; k++)
                            if (imp[j].hide[k] == gd2[i].improv)
                                gd2[i].visible = false;

                        for (int k = 0; k < imp[j].show.Count; k++)
                            if (imp[j].show[k] == gd2[i].improv)
                                gd2[i].visible = true;
                    }
        }

        /// <summary>
        /// Updates the var_mod entry keyed by ind (a pdef1 value), or adds one if none exists, then
        /// reapplies every map modification so the new variation takes effect.
        /// </summary>
        public void ChangeVariation(int ind, int val)
        {
            bool chg = true;
            for (int i = 0; i < var_mod.Count; i++)
                if (var_mod[i].X == ind)
                {
                    var_mod[i] = new Point(ind, val);
                    chg = false;
                }
            if(chg)
                var_mod.Add(new Point(ind, val));
            ApplyMapMods();
        }
        public void ShowBC(int ind)
        {
            bc[ind].visible = true;
            PutOnBE(ind);
        }
        /// <summary>
        /// Clears obst wherever bcind matches, leaving cind and bcind in place; ShowBC stamps the
        /// cells again.
        /// </summary>
        public void HideBC(int ind)
        {
            bc[ind].visible = false;
            for (int i = 0; i < be.Count; i++)
            {
                for (int j = 0; j < be[0].Count; j++)
                    if (be[i][j].bcind == ind)
                        be[i][j].obst = 0;
            }
        }

        /// <summary>
        /// Writes the generator state: seed, each script's progress, five zero Int32 values, and
        /// 22222 as an end value. LoadGenData reads the same layout and discards the end value.
        /// </summary>
        public void SaveGenData(BinaryWriter w)
        {
            w.Write(gen_seed);
            w.Write(gen_script.Count);
            for (int i = 0; i < gen_script.Count; i++)
                gen_script[i].SaveProgress(w);
            w.Write(0);//x
            w.Write(0);//x
            w.Write(0);//x
            w.Write(0);//x
            w.Write(0);//x
            w.Write(22222);
        }
        public void LoadGenData(BinaryReader r)
        {
            gen_seed = r.ReadInt32();
            int pom;
            pom = r.ReadInt32();
            gen_script.Clear();
            for (int i = 0; i < pom; i++)
            {
                gen_script.Add(new ScriptInfo());
                gen_script[i].LoadProgress(r);
            }
            r.ReadInt32();//x
            r.ReadInt32();//x
            r.ReadInt32();//x
            r.ReadInt32();//x
            r.ReadInt32();//x
            pom = r.ReadInt32();
        }
        /// <summary>
        /// Saves only components with pdef1 &gt; 0: position, Z turn, pdef1, and ac_res and ac_pers
        /// each plus 1, so -1 is stored as 0. Then come the improvement flags, room management
        /// state, var_mod pairs, three zero Int32 values, 33333 and three false values.
        /// LoadProgress must read in exactly this order.
        /// </summary>
        public void SaveProgress(BinaryWriter w)
        {
            int pom = 0;
            for (int i = 0; i < bc.Count; i++)
                if (bc[i].pdef1 > 0)
                    pom++;

            w.Write(pom);
            for(int i=0; i<bc.Count; i++)
                if (bc[i].pdef1 > 0)
                {
                    w.Write(bc[i].trans.X);
                    w.Write(bc[i].trans.Y);
                    w.Write(bc[i].trans.Z);
                    w.Write(bc[i].rot.Z);
                    w.Write(bc[i].pdef1);
                    w.Write(bc[i].ac_res+1);
                    w.Write(bc[i].ac_pers+1);
                }

            w.Write(imp.Count);
            for (int i = 0; i < imp.Count; i++)
            {
                w.Write(imp[i].active);
                w.Write(0); w.Write(0); w.Write(0);
            }

            rm.SaveProgress(w);

            w.Write(var_mod.Count);
            for (int i = 0; i < var_mod.Count; i++)
            {
                w.Write(var_mod[i].X);
                w.Write(var_mod[i].Y);
            }

            w.Write(0);//x
            w.Write(0);//x
            w.Write(0);//x

            w.Write(33333);//endiii
            w.Write(false);//x2
            w.Write(false);
            w.Write(false);
        }
        /// <summary>
        /// Restores what SaveProgress wrote onto the components of the map already loaded, matching
        /// by pdef1. bc.pom marks a component as already matched, so several saved entries with the
        /// same pdef1 go to distinct components in bc order; entries with no free match are
        /// dropped. Improvement flags past imp.Count are read and dropped. ApplyMapMods runs at the
        /// end to rebuild visibility and variations.
        /// </summary>
        public void LoadProgress(BinaryReader r)
        {
            int pom = r.ReadInt32();
            int pdef1, ac_res, ac_pers, com;
            Vector3 ppos;
            float rz;
            for (int i=0; i< bc.Count; i++)
                bc[i].pom = 0;
            for (int i = 0; i < pom; i++)
            {
                ppos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                rz = r.ReadSingle();
                pdef1 = r.ReadInt32();
                ac_res = r.ReadInt32();
                ac_pers = r.ReadInt32();
                
                if (pdef1 > 0)
                {
                    for (int j = 0; j < bc.Count; j++)
                        if (bc[j].pdef1 == pdef1 && bc[j].pom == 0)
                        {
                            bc[j].trans = ppos;
                            bc[j].rot.Z = rz;
                            bc[j].ac_res = ac_res - 1;
                            bc[j].ac_pers = ac_pers - 1;
                            bc[j].pom = 1;
                            // Setting j to bc.Count ends the search after the first free match.
                            j = bc.Count;
                        }
                }
            }

            pom = r.ReadInt32();
            for (int i = 0; i < pom; i++)
                if (i < imp.Count)
                {
                    imp[i].active = r.ReadBoolean();
                    r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
                }
                else
                {
                    r.ReadBoolean();
                    r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
                }

            rm.LoadProgress(r);

            pom = r.ReadInt32();
            var_mod.Clear();
            for (int i = 0; i < pom; i++)
                var_mod.Add(new Point(r.ReadInt32(), r.ReadInt32()));

            r.ReadInt32(); // x
            r.ReadInt32(); // x
            r.ReadInt32(); // x
            
            com = r.ReadInt32();
            r.ReadBoolean(); // x2 
            r.ReadBoolean(); // x2
            r.ReadBoolean(); // x2
            
            ApplyMapMods();
        }
        /// <summary>
        /// Collects the visible type-0 floor pieces whose rectangle holds Trans strictly inside. It
        /// then finds each height-map cell that contains the point and keeps the lowest blended
        /// height, returning 0 when nothing matches.
        /// </summary>
        public float GetMapHeight(Vector3 Trans)
        {
            List<int> con = new List<int>();
            float pom = 200; //pom z
            double dis1, dis2, dis3, dis4, dtot;
            for(int i=0;i<gd2.Count;i++)
                if(gd2[i].visible && gd2[i].type==0)
                    if(Trans.X > gd2[i].px && Trans.Y > gd2[i].py && Trans.X < gd2[i].px + gd2[i].sx && Trans.Y < gd2[i].py + gd2[i].sy )
                        con.Add(i);

            for(int i=0; i< con.Count; i++)
                for (int j = 0; j < gd2[con[i]].hmap.Count - 1; j++)
                    for (int k = 0; k < gd2[con[i]].hmap[j].Count - 1; k++)
                    {
                        if (Trans.X >= gd2[con[i]].hmap[j][k].X && Trans.Y >= gd2[con[i]].hmap[j][k].Y &&
                            Trans.X < gd2[con[i]].hmap[j + 1][k + 1].X &&  Trans.Y < gd2[con[i]].hmap[j + 1][k + 1].Y)
                        {

                            dis1 = System.Math.Sqrt(System.Math.Pow(Trans.X - gd2[con[i]].hmap[j][k].X, 2) + 
                                                    System.Math.Pow(Trans.Y - gd2[con[i]].hmap[j][k].Y,2));
                            dis2 = System.Math.Sqrt(System.Math.Pow(Trans.X - gd2[con[i]].hmap[j+1][k].X, 2) +
                                                    System.Math.Pow(Trans.Y - gd2[con[i]].hmap[j+1][k].Y, 2));
                            dis3 = System.Math.Sqrt(System.Math.Pow(Trans.X - gd2[con[i]].hmap[j][k+1].X, 2) +
                                                    System.Math.Pow(Trans.Y - gd2[con[i]].hmap[j][k+1].Y, 2));
                            dis4 = System.Math.Sqrt(System.Math.Pow(Trans.X - gd2[con[i]].hmap[j+1][k+1].X, 2) +
                                                    System.Math.Pow(Trans.Y - gd2[con[i]].hmap[j + 1][k + 1].Y, 2));

                            // The four weights sum to 1: dividing each distance by a third of
                            // their total and taking 1 minus it gives 4 − 3. At a cell centre all
                            // distances are equal, so each becomes 3/4 and each weight 1/4, the
                            // plain average of the four corners.
                            dtot = (dis1 + dis2 + dis3 + dis4) / 3;
                            dis1 /= dtot; dis2 /= dtot; dis3 /= dtot; dis4 /= dtot;
                            dis1 = 1 - dis1;
                            dis2 = 1 - dis2;
                            dis3 = 1 - dis3;
                            dis4 = 1 - dis4;

                            dtot = dis1 * gd2[con[i]].hmap[j][k].Z + dis2 * gd2[con[i]].hmap[j + 1][k].Z +
                                   dis3 * gd2[con[i]].hmap[j][k + 1].Z + dis4 * gd2[con[i]].hmap[j + 1][k + 1].Z;
                            if(dtot < pom)
                                pom = (float)dtot;
                        }

                    }
            // 200 is the start value; if no cell lowered it, the height is 0.
            if (pom == 200)
                pom = 0;

            con.Clear();
            return pom;
        }

        /// <summary>
        /// Shorthand that places the component at Z 0 with only a turn about Z.
        /// </summary>
        public void AddBComponent(int ci_ind, int bc_ind, float x, float y, float rz)
        {
            AddBComponent(ci_ind, bc_ind, new Vector3(x, y, 0), new Vector3(0, 0, rz));
        }
        /// <summary>
        /// Rebuilds room–door links from scratch. After CorrectCorners on every room, each door's
        /// rim is sampled at 12 points 30 degrees (0.5236 radians) apart, with offsets truncated to
        /// whole units; the door centre itself is not tested. If any point lies strictly inside a
        /// room, the room lists the door and the door lists the room, each only once. A door of
        /// radius 5 at (10,0) tests (10,5), (12,4) and so on.
        /// </summary>
        public void FinishStructure()
        {
            bool dcon;
            float ua;
            for (int i = 0; i < room.Count; i++)
                room[i].CorrectCorners();

            for (int i = 0; i < room.Count; i++)
                room[i].con.Clear();
            for (int i = 0; i < door.Count; i++)
                door[i].con.Clear();

            for (int i = 0; i < room.Count; i++)
                for (int j = 0; j < door.Count; j++)
                {
                    dcon = false;
                    for (int k = 0; k < 12; k++)
                        if (door[j].pos.X + (int)(door[j].r * System.Math.Sin(0.5236 * k)) > room[i].x1 &&
                            door[j].pos.X + (int)(door[j].r * System.Math.Sin(0.5236 * k)) < room[i].x2 &&
                            door[j].pos.Y + (int)(door[j].r * System.Math.Cos(0.5236 * k)) > room[i].y1 &&
                            door[j].pos.Y + (int)(door[j].r * System.Math.Cos(0.5236 * k)) < room[i].y2)
                            dcon = true;
                    if (dcon)
                    {
                        ua = 0;
                        for (int k = 0; k < room[i].con.Count; k++)
                            if (room[i].con[k] == j)
                                ua = 1;
                        if(ua==0)
                            room[i].con.Add(j);

                        ua = 0;
                        for (int k = 0; k < door[j].con.Count; k++)
                            if (door[j].con[k] == i)
                                ua = 1;
                        if(ua==0)
                            door[j].con.Add(i);

                    }
            
                }
            

        }
    }
}
