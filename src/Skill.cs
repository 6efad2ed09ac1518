/*
 * Describes one node of a skill tree and reads it from a binary stream. The node holds a tree
 * index, a required level, a position that SkillsData scales over a 1000-unit range, the
 * skill-point track it draws on, its texts, nested script lists and the indices of prerequisite
 * skills. Load reads the fields in a fixed order that has to match the file, ending with three
 * reserved ints. The unlocked flag is not part of this record; it is restored from progress data.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;


namespace RPGView
{
    public class Skill
    {
        public int                                 tree;            //from the list m_stree
        public int                                 req_lvl;
        public int                                 posx;
        public int                                 posy;

        /// <summary>
        /// Index into the skill-point list; SkillsData reads sp[type] to find the points and level
        /// this skill uses.
        /// </summary>
        public int                                 type;

        /// <summary>
        /// -1 marks a top-level skill that is drawn in the tree; any other value makes this a
        /// sub-entry listed under its master in the info panel.
        /// </summary>
        public int                                 master_skill = -1; // skill index (in Skills.sk list)
        public string                              icon = "";
        public string                              name = "new";     //descr
        public string                              disp_name = "";   //appears on screen
        public string                              disp_text = "";   // "-//-"                   --||--


        /// <summary>
        /// Outer list of script lists; SkillsData checks and applies only script[0] when unlocking.
        /// </summary>
        public List<List<ScriptInfo>>              script = new List<List<ScriptInfo>>();

        public List<int>                           req_skill = new List<int>();
        // skills in Skills.sk list

        public bool                                unlocked = false;



        public Skill()
        {
        }
        public Skill(BinaryReader r)
        {
            this.Load(r);
        }

        public void Load(BinaryReader r)
        {
            int         count;
            int         count1;
            int         i;
            int         j;


            this.master_skill = r.ReadInt32();
            this.tree = r.ReadInt32();
            this.req_lvl = r.ReadInt32();
            this.posx = r.ReadInt32();
            this.posy = r.ReadInt32();
            this.type = r.ReadInt32();
            this.icon = r.ReadString();
            this.name = r.ReadString();
            this.disp_name = r.ReadString();
            this.disp_text = r.ReadString();

            //scripts
            count1 = r.ReadInt32();
            // Each outer entry is prefixed by its own count of ScriptInfo records.
            this.script.Clear();
            for (j = 0; j < count1; j++)
            {
                this.script.Add(new List<ScriptInfo>());
                count = r.ReadInt32();
                for (i = 0; i < count; i++)
                {
                    this.script[j].Add(new ScriptInfo());
                    this.script[j][i].Load(r);
                }
            }

            //req skills
            count1 = r.ReadInt32();
            this.req_skill.Clear();
            for (i = 0; i < count1; i++)
                this.req_skill.Add(r.ReadInt32());


            // Three reserved ints close the record.
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }
    }
}
