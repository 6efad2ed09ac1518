namespace RPGView
{
    /// <summary>
    /// One record per asset being loaded, mapping its old index to its new one.
    /// </summary>
    public class ACLoadStructure
    {
        public int       old_index;
            //old asset index (before loading)
            //descr is in mall_names.dat

        public int       new_index;

        public int       type;
            //asset type AC_...

        public int       clone_of;
            //if >=0 is a clone of asset clone_of

        public int       bc_pdef;
            //pdef for battle component

        public int       clone_org;

        public int       variant;


        public ACLoadStructure()
        {
        }
        /// <summary>
        /// variant is never set here and keeps its default 0; new_index starts at -1 until the
        /// loaded position is assigned.
        /// </summary>
        public ACLoadStructure(int sindex, int stype, int sclone_of, int sbc_pdef,int sclone_org)
        {
            this.old_index = sindex;
            this.type = stype;
            this.clone_of = sclone_of;
            this.new_index = -1;
            this.bc_pdef = sbc_pdef;
            this.clone_org = sclone_org;
        }
     }
}
