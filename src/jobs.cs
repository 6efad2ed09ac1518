/*
 * Holds item, slot and shop data read from binary streams, and the list of citizens that JobsInfo
 * places on a map's job spots. JobsInfo.Load reads player jobs and public types from one data file
 * and public jobs from a second. InitCustomers first calls ClearCustomers to free every actor. It
 * then fills each visible job spot with a pooled citizen or a freshly generated employee, and adds
 * co-actors for the spot's animation. FillCitizens then copies each placed citizen into its actor.
 * Citizens refer to actors, types, jobs and schedules by list index, so ac, cit, ut and uj must
 * stay aligned with those indexes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.IO;
using DirXObjects;


namespace RPGView 
{
  #region SlotItem

  /// <summary>
  /// Ties a category index to a slot index. eq_it starts at -1 until an item is assigned.
  /// </summary>
  public class SlotItem
  {
    public int ic_ind;
    public int slot_ind;
    public int eq_it = -1;
    public bool locked = false;

    public SlotItem(int ic_ind, int slot_ind)
    {
      this.ic_ind = ic_ind;
      this.slot_ind = slot_ind;
    }

    /// <summary>
    /// Save slot item
    /// </summary>
    /// <param name="w"></param>
    public void SaveProgress(BinaryWriter w)
    {
      w.Write(ic_ind);
      w.Write(slot_ind);
      w.Write(eq_it);
      if (locked) w.Write(1); else w.Write(0);
      w.Write(0);
      w.Write(0);
    }
  }

  #endregion

#region InventoryItem

  /// <summary>
  /// Has two record formats. Save/Load use three ints and leave amount untouched, so a freshly
  /// constructed item keeps amount 1. SaveProgress/LoadProgress use seven ints, including amount
  /// and three padding values.
  /// </summary>
  public class InventoryItem
  {
    public int ic_nmr;
    public int it_nmr;
    public int pos;
    public int amount = 1;
    public int price_mod = 100;

    public InventoryItem()
    {

    }

    public InventoryItem(int icn, int itn, int am)
    {
      ic_nmr = icn;
      it_nmr = itn;
      amount = am;
    }

    /// <summary>
    /// Only the identity and price modifier go into the static data. pos and amount are not
    /// written.
    /// </summary>
    public void Save(BinaryWriter w)
    {
      w.Write(ic_nmr);
      w.Write(it_nmr);
      w.Write(price_mod);
    }

    /// <summary>
    /// Reads in exactly the order Save writes.
    /// </summary>
    public void Load(BinaryReader r)
    {
      ic_nmr = r.ReadInt32();
      it_nmr = r.ReadInt32();
      price_mod = r.ReadInt32();
    }

    /// <summary>
    /// Progress record: category, item, amount, price modifier, then three zeros.
    /// </summary>
    public void SaveProgress(BinaryWriter w)
    {
      w.Write(ic_nmr);
      w.Write(it_nmr);
      w.Write(amount);
      w.Write(price_mod);
      w.Write(0);
      w.Write(0);
      w.Write(0);
    }

    /// <summary>
    /// Mirrors SaveProgress. The three trailing reads consume the padding so the next record starts
    /// at the right offset.
    /// </summary>
    public void LoadProgress(BinaryReader r)
    {
      ic_nmr = r.ReadInt32();
      it_nmr = r.ReadInt32();
      amount = r.ReadInt32();
      price_mod = r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
    }
  }

#endregion

  /// <summary>
  /// Load reads name, description, a count-prefixed slot list and a count-prefixed item list. uit
  /// and set_ok are not read from the stream.
  /// </summary>
  public class ItemCathegory
  {
    #region Data members

    public string name = "Cat";
    public string descr = "";
    public List<SlotData> sd = new List<SlotData>();
    public List<ItemData> it = new List<ItemData>();
    public List<ItemData> uit = new List<ItemData>();
    public bool set_ok = false;

    #endregion

    public void Load(BinaryReader r, int icat)
    {
      name = r.ReadString();
      descr = r.ReadString();

      int df = r.ReadInt32();
      sd.Clear();
      for (int cf = 0; cf < df; cf++)
      {
        sd.Add(new SlotData());
        sd[cf].Load(r);
      }

      df = r.ReadInt32();
      it.Clear();
      for (int cf = 0; cf < df; cf++)
      {
        it.Add(new ItemData());
        it[cf].Load(r);
        // The caller's category index replaces the icat value that ItemData.Load just read from
        // the item record.
        it[cf].icat = icat;
      }
    }
  }

  #region SlotData

  /// <summary>
  /// Load reads name, type, position and category, then discards three Int32 values. visible is not
  /// stored in the stream.
  /// </summary>
  public class SlotData
  {
    public string name = "new";
    public int type;
    public int px;
    public int py;
    public int cat;
    public bool visible = true;

    public void Load(BinaryReader r)
    {
    name = r.ReadString();
    type = r.ReadInt32();
    px = r.ReadInt32();
    py = r.ReadInt32();
      cat = r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
    }
  }

  #endregion

  #region ItemData

  public class ItemData
  {
    #region Data members

    public string name = "new item";
    public string desc = "";
    public string img = "";
    public int price;
    public int type;
    public int max_nmr = -1;
    public int batch_size;
    public int ms_mod = -1;
    public int ms_apply = -1;
    public int sellm = 75;
    public int icat;
    public int rank = 0;
    public int duel_role;
    public int duel_cat;
    public int duel_diff;
    public int loot;

    public List<int> slot = new List<int>();
    public List<ScriptInfo> escript = new List<ScriptInfo>();
    public List<ScriptInfo> uscript = new List<ScriptInfo>();

    #endregion

    #region Constructors

    public ItemData(int icat)
    {
      this.icat = icat;
    }

    public ItemData()
    { 
    
    }

    #endregion

    /// <summary>
    /// Scans every entry without stopping early, so the last matching index is returned, or -1 if
    /// none match. For example, matches at 1 and 3 give 3.
    /// </summary>
    public int IsScript(string str, string op)
    {
      int rval = -1;

      for (int i = 0; i < escript.Count; i++)
        if (escript[i].str == str && escript[i].op == op)
          rval = i;

      return rval;
    }

    /// <summary>
    /// Load 
    /// </summary>
    /// <param name="r"></param>
    public void Load(BinaryReader r)
    {
      // The field order below is the file layout and must not be reordered. ms_mod and ms_apply
      // are not read, so they keep their -1 defaults.
      name = r.ReadString();
      desc = r.ReadString();
      img  = r.ReadString();
      icat = r.ReadInt32();

      // A string sits here in the record and must be consumed even though its value is dropped.
      r.ReadString(); // used category
      price = r.ReadInt32();
      type  = r.ReadInt32();
      max_nmr = r.ReadInt32();
      batch_size = r.ReadInt32();
      // A stored batch size of 0 or less becomes 1. For example, -3 is read back as 1.
      if (batch_size <= 0) batch_size = 1;

      int df = r.ReadInt32();
      escript.Clear();
      for (int cf = 0; cf < df; cf++)
      {
        escript.Add(new ScriptInfo());
        escript[cf].Load(r);
      }

      // rank lies between the equip script list and the slot list in the stream.
      rank = r.ReadInt32();

      df = r.ReadInt32();
      slot.Clear();
      for (int cf = 0; cf < df; cf++)
        slot.Add(r.ReadInt32());

      df = r.ReadInt32();
      uscript.Clear();
      for (int cf = 0; cf < df; cf++)
      {
        uscript.Add(new ScriptInfo());
        uscript[cf].Load(r);
      }

      // After the use scripts come loot, sell modifier and the three duel values. Six ints and
      // three booleans of padding follow and are read only to keep the stream aligned.
      loot = r.ReadInt32();
      sellm = r.ReadInt32();
      duel_role = r.ReadInt32();
      duel_cat = r.ReadInt32();
      duel_diff = r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      r.ReadBoolean();
      r.ReadBoolean();
      r.ReadBoolean();
    }
  }

  #endregion

  #region ShopInventory

  /// <summary>
  /// Save writes name, item count and each item's three-int record. Load reads the same sequence
  /// back. pm is not part of the stream.
  /// </summary>
  public class ShopInventory
  {
    #region Data members

    public string name = "General store";
    public int pm = 100;
    public List<InventoryItem> inv = new List<InventoryItem>();

    #endregion

    public void Save(BinaryWriter w)
    {
      w.Write(name);

      w.Write(inv.Count);
      for (int i = 0; i < inv.Count; i++)
        inv[i].Save(w);
    }

    /// <summary>
    /// Clears inv before reading, so the stream's list replaces any existing stock.
    /// </summary>
    public void Load(BinaryReader r, int icat)
    {
      name = r.ReadString();

      int df = r.ReadInt32();
      inv.Clear();
      for (int cf = 0; cf < df; cf++)
      {
        inv.Add(new InventoryItem());
        inv[cf].Load(r);
      }
    }
  }

  #endregion

  #region JobsInfo

  /// <summary>
  /// Owns the citizen pool and the actor list it borrows from. A citizen is pooled when map_id is
  /// -2. It is placed when map_id holds a map index and bc_pdef1 names the spot it serves.
  /// </summary>
  public class JobsInfo 
  {
    /// <summary>
    /// Supplies the bc spot list that InitCustomers scans. It must be assigned before that call.
    /// </summary>
    public StaticObjects so = null;
    #region Data members

    public List<PlayerJob> pj = new List<PlayerJob>();
    public List<PublicType> ut = new List<PublicType>();
    public List<PublicJob> uj = new List<PublicJob>();
    public List<ActorInfo> ac = new List<ActorInfo>();
    /// <summary>
    /// A single generator serves every random pick: citizen, schedule, hiding roll, variant and
    /// generation seed.
    /// </summary>
    public Random ra1 = new Random();
    public TimeClock time = new TimeClock();
    /// <summary>
    /// The map last filled. FillCitizens sets it, and ResetMap and SaveProgress read it.
    /// </summary>
    public int map_act = 1;

    /// <summary>
    /// InvokedGets invoked directly whenever no free actor matches. The handler must be attached,
    /// and it must append the new clone to ac, because callers take ac.Count - 1 as the clone's
    /// index right after the call.
    /// </summary>
    public event CloneActorHandler onCloneActor;

    public List<Citizen> cit = new List<Citizen>();
    /// <summary>
    /// pdef3 values listed here cause InitCustomers to skip those spots.
    /// </summary>
    public List<int> disabled = new List<int>();

    /// <summary>
    /// Scratch list of candidate schedule indexes. It is cleared before each use.
    /// </summary>
    private List<int> lpom = new List<int>();
    #endregion

    /// <summary>
    /// Returns every actor to the free state, so InitCustomers can reserve actors again from
    /// scratch.
    /// </summary>
    public void ClearCustomers()
    {
      for (int i = 0; i < ac.Count; i++)
      {
        ac[i].cust_free = true;

        ac[i].after_job = false;
        for (int j = 0; j < ac[i].aai.sch.Count; j++)
          if (ac[i].aai.sch[j].org_comp == -1)
            ac[i].aai.sch[j].comp = ac[i].aai.sch[j].org_comp;

        // Actors still bound to a citizen lose that binding, their companion target and their
        // combat state.
        if (ac[i].cit_ind != -1)
        {
          ac[i].amc.comp_target = -1;
          ac[i].cit_ind = -1;

          ac[i].UnCitPers();
          ac[i].cai.EndCombat();
        }

        // Cloned customer actors drop their day schedules, sync and spot state, and are taken off
        // the map.
        if (ac[i].clone_of != -1 && ac[i].type == (int)ActorInfo.ActorType.TYPE_CUSTOMER)
        {
          ac[i].dsch.Clear();
          ac[i].adsch.Clear();
          ac[i].asch = -1;
          ac[i].sync_to = -1;
          ac[i].occupied = -1;
          ac[i].spot_act = -1;
          ac[i].in_map = false;
        }

        // An in-range reset_cit flags that citizen, so FillCitizens regenerates it before its next
        // use.
        if (ac[i].reset_cit > -1 && ac[i].reset_cit < cit.Count)
        {
          cit[ac[i].reset_cit].reset = true;
          ac[i].reset_cit = -1;
        }
      }
    }

    public void InitCustomers(int map_ind)
    {
      int ind_nmr = -1;
      int ind_customer = -1;
      int sch_customer = -1;
      int sch_cid;
      int cor_id = -1;
      int var_sel;
      int co_ac;
      int org_ac;

      int cust_acnmr = 0;
      int uj_ind;
      List<int> lpi = new List<int>();
      List<PomAC> pom_ac = new List<PomAC>();

      // All actors are freed first, so the cust_free checks below only see reservations made
      // during this call.
      ClearCustomers();

      // Localize customers from older days

      for (int i = 0; i < cit.Count; i++)
        if (cit[i].time_last + cit[i].time_stamp < time.GetDateStamp())
        {
          // Expired citizens return to the pool. A citizen expires when time_last + time_stamp is
          // below the date stamp. For example, stamp 1000 with time_last 240 expires once
          // GetDateStamp passes 1240.
          cit[i].map_id = -2;
          cit[i].bc_pdef1 = -1;
          cit[i].force_hidden = false;
          cit[i].uj_ind = -1;
        }

      // Localize inactive customers 

      for (int i = 0; i < so.bc.Count; i++)
        if (so.bc[i].pdef3 > 0 && !so.bc[i].visible)
        {
          // Spots with a job that are currently hidden release any citizen placed on them for this
          // map.
          for (int j = 0; j < cit.Count; j++)
            if (cit[j].map_id == map_ind && cit[j].bc_pdef1 == so.bc[i].pdef1)
            {
              cit[j].map_id = -2;
              cit[j].bc_pdef1 = -1;
              cit[j].force_hidden = false;
              cit[j].uj_ind = -1;
            }
        }

      // For each job
      for (int i = 0; i < so.bc.Count; i++)
        if (so.bc[i].pdef3 > 0 && so.bc[i].visible && !disabled.Contains(so.bc[i].pdef3))
        {
          // Per-spot search state. If several citizens claim this spot, the last one found wins.
          ind_nmr = -1;
          ind_customer = -1;
          sch_customer = -1;
          for (int j = 0; j < cit.Count; j++)
            if (cit[j].map_id == map_ind && cit[j].bc_pdef1 == so.bc[i].pdef1)
            {
              ind_nmr = j;
            }

          uj_ind = -1;
          // Picks the public job for this spot whose hour window contains now. With hstart 8 and
          // hend 17, time stamps 480 to 1020 inclusive qualify. The last matching job wins.
          for (int j = 0; j < uj.Count; j++)
            if (uj[j].pdef == so.bc[i].pdef3 && this.time.GetTimeStamp() >= uj[j].hstart * 60 && !(this.time.GetTimeStamp() > uj[j].hend * 60))
              uj_ind = j;

          // A citizen already holding this spot is released to the free pool when no job is
          // active now.
          if (uj_ind == -1 && ind_nmr > -1)
          {
            cit[ind_nmr].map_id = -2;
            cit[ind_nmr].bc_pdef1 = -1;
            ind_nmr = -1;
          }

          // If no extant customer assigned to job
          if (ind_nmr == -1)
          {
            // Find new extant customer for this job by all types
            lpi.Clear();
            // Candidates are pooled citizens whose public type lists the active job.
            if (uj_ind > -1)
            {
              for (int j = 0; j < cit.Count; j++)
                if (cit[j].map_id == -2)
                {
                  for (int k = 0; k < ut[cit[j].ut_ind].js.Count; k++)
                    if (ut[cit[j].ut_ind].js[k].job == uj_ind)
                      lpi.Add(j);
                }
            }

            // Remove customers for busy actors
            for (int i2 = 0; i2 < lpi.Count; i2++)
            {
              // A candidate is dropped when no free actor shares its master's family and variant.
              // The last remaining candidate is never dropped, so one can survive and later get a
              // cloned actor.
              ind_customer = -1;
              for (int j = 0; j < ac.Count; j++)
                if ((j == ut[cit[lpi[i2]].ut_ind].ac_ind || ac[j].clone_of == ac[ut[cit[lpi[i2]].ut_ind].ac_ind].clone_of) &&
                  ac[j].variant == cit[lpi[i2]].variant && ac[j].cust_free)
                  ind_customer = j;
              if (ind_customer == -1 && lpi.Count > 1)
              {
                lpi.RemoveAt(i2); i2--;
              }
            }

            // One candidate is chosen at random from those left.
            if (lpi.Count > 0)
              ind_nmr = lpi[ra1.Next(lpi.Count)];

            // If there is some extant customer
            if (ind_nmr != -1)
            {
              // The job's change code sets how long the citizen stays. 0 gives 1440 from the day
              // stamp. 1 gives 240 and 2 gives 60 from the date stamp. 3 never expires, because
              // int.MaxValue plus 0 is never below the date stamp. 4 expires at the next check.
              if (uj[uj_ind].change == 0)
              {
                cit[ind_nmr].time_last = 1440;
                cit[ind_nmr].time_stamp = this.time.GetDayTimeStamp();
              }

              if (uj[uj_ind].change == 1)
              {
                cit[ind_nmr].time_last = 240;
                cit[ind_nmr].time_stamp = this.time.GetDateStamp();
              }

              if (uj[uj_ind].change == 2)
              {
                cit[ind_nmr].time_last = 60;
                cit[ind_nmr].time_stamp = this.time.GetDateStamp();
              }

              if (uj[uj_ind].change == 3)
              {
                cit[ind_nmr].time_last = int.MaxValue;
                cit[ind_nmr].time_stamp = 0;
              }

              if (uj[uj_ind].change == 4)
              {
                cit[ind_nmr].time_last = 0;
                cit[ind_nmr].time_stamp = 0;
              }

              cit[ind_nmr].uj_ind = uj_ind;
            }
          }

          if (ind_nmr != -1)
          {
            // Attach citizen to customer
            ind_customer = -1;
            // Looks for a free actor of the citizen's master family and variant. The last match is
            // used, and a clone is made when none is free.
            for (int j = 0; j < ac.Count; j++)
              if ((j == ut[cit[ind_nmr].ut_ind].ac_ind || ac[j].clone_of == ac[ut[cit[ind_nmr].ut_ind].ac_ind].clone_of) &&
                  ac[j].variant == cit[ind_nmr].variant && ac[j].cust_free) ind_customer = j;
            if (ind_customer == -1)
            {
              onCloneActor(ut[cit[ind_nmr].ut_ind].ac_ind, (int)ActorInfo.ActorType.TYPE_GLOBAL_BOT, cit[ind_nmr].variant);
              ind_customer = ac.Count - 1;
            }

            cit[ind_nmr].map_id = map_ind;
            cit[ind_nmr].bc_pdef1 = so.bc[i].pdef1;
            cit[ind_nmr].ac_ind = ind_customer;
            cit[ind_nmr].pers.uj_ind = uj_ind;

            // Select common active schedule according to citizen (main)

            lpom.Clear();
            // Collects every schedule the citizen's type assigns to this job. The next steps
            // filter and pick among them.
            for (int j = 0; j < ut[cit[ind_nmr].ut_ind].js.Count; j++)
              if (ut[cit[ind_nmr].ut_ind].js[j].job == uj_ind)
              {
                lpom.Add(ut[cit[ind_nmr].ut_ind].js[j].sch);
              }

            // Schedules whose insert script fails the common active check are removed. The index
            // is stepped back after each removal so no entry is skipped.
            for (int i2 = 0; i2 < lpom.Count; i2++)
              if (ac[ind_customer].CheckScripts(ac[ind_customer].aai.sch[lpom[i2]].insert_script, false, ActorInfo.ScriptCall.COMMON_ACTIVE_CHECK) == false)
              {
                lpom.RemoveAt(i2); i2--;
              }

            // Finds the highest priority among the surviving schedules. The loop after it removes
            // all lower ones, so only top-priority schedules stay. For example, priorities 2, 5, 5
            // leave the two 5s.
            cust_acnmr = -1000;
            for (int i2 = 0; i2 < lpom.Count; i2++)
              if (ac[ind_customer].aai.sch[lpom[i2]].prior > cust_acnmr)
                cust_acnmr = ac[ind_customer].aai.sch[lpom[i2]].prior;

            for (int i2 = 0; i2 < lpom.Count; i2++)
              if (ac[ind_customer].aai.sch[lpom[i2]].prior < cust_acnmr)
              {
                lpom.RemoveAt(i2); i2--;
              }

            // If every schedule was filtered out, the citizen keeps its previous sch_ind.
            if (lpom.Count > 0)
            {
              sch_customer = lpom[ra1.Next(lpom.Count)];
              cit[ind_nmr].sch_ind = sch_customer;
            }

            // sch_customer stays -1 when lpom ends up empty.
            if (sch_customer != -1 && ind_customer != -1)
            {
              cit[ind_nmr].force_hidden = false;
              // The citizen is hidden when a roll of 0 to 99 exceeds the weekday's probability. A
              // day_prob of 70 hides it on rolls 71 to 99. A limited-length schedule also hides it
              // before its start minute or after its end minute.
              if (ra1.Next(100) > ac[ind_customer].aai.sch[sch_customer].day_prob[(time.d - 1) % 7]) cit[ind_nmr].force_hidden = true;
              if (ac[ind_customer].aai.sch[sch_customer].last != -1 && this.time.GetMinutes() < ac[ind_customer].aai.sch[sch_customer].GetStartMinutes()) cit[ind_nmr].force_hidden = true;
              if (ac[ind_customer].aai.sch[sch_customer].last != -1 && this.time.GetMinutes() > ac[ind_customer].aai.sch[sch_customer].GetEndMinutes()) cit[ind_nmr].force_hidden = true;
            }

            // Reserves the actor so later spots in this call cannot reuse it.
            ac[ind_customer].cust_free = false;

            pom_ac.Add(new PomAC(ind_customer, ind_nmr, i, uj_ind, (int)PomAC.ACType.AC_CUSTOMER, cit[ind_nmr].pers.com_title, cit[ind_nmr].pers.relation));
          }

          // Public type employee
          sch_cid = -1;
          // With no citizen for the spot, an employee of a random public type that lists this job
          // is generated instead.
          if (ind_nmr == -1)
          {
            // Find public type for this job
            lpi.Clear();
            for (int j = 0; j < ut.Count; j++)
            {
              for (int k = 0; k < ut[j].js.Count; k++)
                if (ut[j].js[k].job == uj_ind) lpi.Add(j);
            }

            if (lpi.Count > 0) sch_cid = lpi[ra1.Next(lpi.Count)];
            if (sch_cid != -1)
            {
              // Generate new employee and prepare him as environment bot
              ind_customer = -1;
              var_sel = ut[sch_cid].variant;
              // A type variant of -1 picks a random variant of the base actor.
              if (var_sel == -1) var_sel = ra1.Next(ac[ut[sch_cid].ac_ind].va.Count);
              for (int j = 0; j < ac.Count; j++)
                if ((j == ut[sch_cid].ac_ind || ac[j].clone_of == ac[ut[sch_cid].ac_ind].clone_of) &&
                    var_sel == ac[j].variant && ac[j].cust_free) ind_customer = j;
              if (ind_customer == -1)
              {
                onCloneActor(ut[sch_cid].ac_ind, (int)ActorInfo.ActorType.TYPE_GLOBAL_BOT, var_sel);
                ind_customer = ac.Count - 1;
              }

              // Generation writes straight into the actor. No Citizen entry is created, and
              // cit_ind -2 marks the actor as such an employee.
              GenerateCitizen(ut[sch_cid], ind_customer, ra1.Next(1000000));
              // Falls back to schedule 0. The loop then takes the last schedule the type maps to
              // this job.
              sch_customer = 0;

              // Find correct schedule
              for (int j = 0; j < ut[sch_cid].js.Count; j++)
                if (ut[sch_cid].js[j].job == uj_ind) sch_customer = ut[sch_cid].js[j].sch;

              // Setting comp to the spot's pdef1 binds the schedule to this spot before it is
              // inserted.
              ac[ind_customer].aai.sch[sch_customer].comp = so.bc[i].pdef1;
              ac[ind_customer].pers.uj_ind = uj_ind;
              ac[ind_customer].InsertIntoSchedule(time.h, time.m, sch_customer, (int)ActorInfo.ScheduleStart.SCH_START_ALWAYS);
              ac[ind_customer].cust_free = false;
              ac[ind_customer].cit_ind = -2;

              pom_ac.Add(new PomAC(ind_customer, ind_nmr, i, uj_ind, (int)PomAC.ACType.AC_TEAM, ac[ind_customer].pers.com_title, ac[ind_customer].pers.relation));
            }
          }
          
          // Bot coactors
          cor_id = -1;
          // Co-actors are filled only for schedules with rtype 1, and only when the customer is
          // visible or is an employee.
          if (ind_customer != -1 && sch_customer != -1 && ac[ind_customer].aai.sch[sch_customer].rtype == 1 && (ind_nmr == -1 || !cit[ind_nmr].force_hidden))
          {
            // The animation spot selected by the schedule lists the actor slots to fill.
            Spot2Info s = ac[ind_customer].spot2[ac[ind_customer].aai.sch[sch_customer].sel_anim];
            cust_acnmr = 0;
            // cust_acnmr counts the slots, so far, whose actor shares the customer's family. It
            // picks which same-family occurrence gets retargeted below.
            for (int j = 0; j < s.actor.Count; j++)
              if (s.actor[j].ac_org >= 0)
              {
                if (ac[s.actor[j].ac_org].clone_of == ac[ind_customer].clone_of) cust_acnmr++;
                // The first same-family slot whose ac_org equals the customer's clone_of is
                // skipped as the customer itself. Later ones and other families get a co-actor.
                if (s.actor[j].ac_org != ac[ind_customer].clone_of || cust_acnmr > 1)
                {
                  co_ac = s.actor[j].ac_org;
                  cor_id = -1;
                  ind_nmr = -1;
                  // Find extant actor
                  for (int k = 0; k < ac.Count; k++)
                    if (ac[k].clone_of == ac[co_ac].clone_of && ac[k].cust_free) cor_id = k;

                  // If none found, make new
                  if (cor_id == -1)
                  {
                    // A clone is made when no free actor of the co-actor's family exists. The
                    // free-actor search keeps the last match.
                    onCloneActor(co_ac, (int)ActorInfo.ActorType.TYPE_GLOBAL_BOT, ac[co_ac].variant);
                    cor_id = ac.Count - 1;
                  }

                  ac[cor_id].cust_free = false;

                  // Need to change all targets
                  org_ac = s.actor[j].ac_org;
                  // Retargets the slots in every spot entry of the customer. Other families point
                  // all their matching slots at cor_id. The customer's own family points only its
                  // cust_acnmr-th occurrence in each entry; for example, with cust_acnmr 2 only
                  // the second same-family slot changes.
                  for (int k = 0; k < ac[ind_customer].spot2.Count; k++) // Change also pattern
                  {
                    if (ac[org_ac].clone_of != ac[ind_customer].clone_of) // common case
                    {
                      for (int xi = 0; xi < ac[ind_customer].spot2[k].actor.Count; xi++)
                        if (ac[ind_customer].spot2[k].actor[xi].ac_org >= 0 &&
                            cor_id >= 0 && ac[ac[ind_customer].spot2[k].actor[xi].ac_org].clone_of == ac[cor_id].clone_of)
                          ac[ind_customer].spot2[k].actor[xi].ac_ind = cor_id;
                    }

                    if (ac[org_ac].clone_of == ac[ind_customer].clone_of) // Need only number of occurences in spot
                    {
                      int icorn = 0;
                      for (int xi = 0; xi < ac[ind_customer].spot2[k].actor.Count; xi++)
                      {
                        if (ac[ind_customer].spot2[k].actor[xi].ac_org >= 0 && ac[ac[ind_customer].spot2[k].actor[xi].ac_org].clone_of == ac[ind_customer].clone_of) icorn++;

                        if (icorn == cust_acnmr && ac[ind_customer].spot2[k].actor[xi].ac_org >= 0 &&
                            cor_id >= 0 && ac[ac[ind_customer].spot2[k].actor[xi].ac_org].clone_of == ac[cor_id].clone_of)
                          ac[ind_customer].spot2[k].actor[xi].ac_ind = cor_id;
                      }
                    }
                  }

                  // Find new customer for bot in spot
                  lpi.Clear();
                  // A pooled citizen whose master actor shares the co-actor's family may take over
                  // the co-actor.
                  for (int k = 0; k < cit.Count; k++)
                    if (ac[cit[k].mast_ac].clone_of == ac[co_ac].clone_of && cit[k].map_id == -2) lpi.Add(k);

                  if (lpi.Count > 0)
                    ind_nmr = lpi[ra1.Next(lpi.Count)];

                  // Fill citizen with new bot
                  if (ind_nmr != -1)
                  {
                    // The co-actor takes the citizen's personality and is placed on this map.
                    // time_last of 1 makes the stay short under the expiry test.
                    ac[cor_id].pers = cit[ind_nmr].pers;
                    cit[ind_nmr].ac_ind = cor_id;
                    ac[cor_id].cit_ind = ind_nmr;
                    cit[ind_nmr].map_id = map_ind;
                    cit[ind_nmr].time_last = 1;

                    pom_ac.Add(new PomAC(cor_id, ind_nmr, i, uj_ind, (int)PomAC.ACType.AC_BGEN, cit[ind_nmr].pers.com_title, cit[ind_nmr].pers.relation));
                  }
                }
              }
          }
        }

      // Every citizen now on this map has its effect-7 personality items set to their minimum.
      for (int i = 0; i < cit.Count; i++)
        if (cit[i].map_id == map_ind)
        {
          for (int j = 0; j < cit[i].pers.si.Count; j++)
            if (cit[i].pers.si[j].si_effect.Contains(7)) // Alertness
            {
              cit[i].pers.si[j].Val = cit[i].pers.si[j].min_val;
            }
        }

      // Pushes each placed citizen's state into its actor once all spots are assigned.
      FillCitizens(map_ind);
    }

    /// <summary>
    /// Prefer to call InitCustomers
    /// </summary>
    /// <param name="map_ind"></param>
    public void FillCitizens(int map_ind)
    {
      // Records the map, so ResetMap and SaveProgress act on it.
      this.map_act = map_ind;

      for (int i = 0; i < cit.Count; i++)
        if (cit[i].map_id == map_ind)
        {
          if (cit[i].reset)
          {
            // Citizens flagged by ClearCustomers are regenerated before being copied. The flag is
            // then cleared, so this happens once.
            ResetCitizen(i, cit[i].ac_ind);
            cit[i].reset = false;
          }

          CitizenToActor(i, cit[i].ac_ind, true);
        }
    }

    public void CitizenToActor(int c_ind, int ac_ind, bool copy_sch)
    {
      // Binds citizen and actor both ways. Flags whose reset code is 2 go back to their start
      // values.
      cit[c_ind].ac_ind = ac_ind;
      ac[ac_ind].pers = cit[c_ind].pers;
      cit[c_ind].ResetFlags(2);

      // The citizen's body data flows into the actor's modifier, dependencies are solved, and
      // modifiers are rebuilt from that body data.
      if (ac[ac_ind].mod != null) ac[ac_ind].mod.bgen.Copy(cit[c_ind].bgen);
      ac[ac_ind].SolveDepend((int)Modifier.ModifierType.DEP_SEED, (int)Modifier.ModifierParam.SET_PARAM);
      if (ac[ac_ind].mod != null) ac[ac_ind].mod.ModFromBgen((int)Modifier.ModifierSystem.SYS_NPR);

      // Insert according to normal schedule
      if (cit[c_ind].sch_ind != -1 & copy_sch)
      {
        // Binds the citizen's schedule to its spot and inserts it, replacing the current entry. A
        // day schedule is also added when time.per_active is set.
        ac[ac_ind].aai.sch[cit[c_ind].sch_ind].comp = cit[c_ind].bc_pdef1;
        ac[ac_ind].InsertIntoSchedule(time.h, time.m, cit[c_ind].sch_ind, (int)ActorInfo.ScheduleStart.SCH_START_ALWAYS_REPLACE);
        if (time.per_active) ac[ac_ind].dsch.Add(new DaySch(ac[ac_ind].aai.sch[cit[c_ind].sch_ind], cit[c_ind].sch_ind));
      }

      ac[ac_ind].force_hidden = cit[c_ind].force_hidden;
      ac[ac_ind].cit_ind = c_ind;
      // Restores full HP and MP for the newly bound actor.
      ac[ac_ind].cai.hp = ac[cit[c_ind].ac_ind].cai.hp_max;
      ac[ac_ind].cai.mp = ac[ac_ind].cai.mp_max;
    }

    public void ResetMap()
    {
      // A zero time_stamp makes the expiry test depend on time_last alone. The next InitCustomers
      // then releases these citizens, except for those with time_last int.MaxValue.
      for (int i = 0; i < cit.Count; i++)
        if (cit[i].map_id == map_act) cit[i].time_stamp = 0;
    }

    public void GenerateCity()
    {
      // Adds cit_nmr citizens for each public type.
      for (int i = 0; i < ut.Count; i++)
      {
        for (int j = 0; j < ut[i].cit_nmr; j++) AddCitizen(i);
      }
    }

    public void GenerateCitizen(PublicType aut, int acsel, int seed)
    {
      // Randomizes the actor's modifiers and name. Callers copy the result into a Citizen.
      ac[acsel].mod.RandomizeModifiers(ra1.Next(seed));
      ac[acsel].RandomName();

      int dx = 0;
      int ax = ra1.Next(100);
      int dp = -1;
      int nmr = 0;
      // Cumulative weights against a roll of 0 to 99. With weights 30 and 50, a roll of 45 passes
      // the first (45 ≥ 30) and stops at the second (45 < 80), so ms_ind[1] is used. A roll past
      // the total leaves clothes at 0.
      for (int i = 0; i < aut.ms_prob.Count; i++)
      {
        nmr += aut.ms_prob[i];
        if (ax < nmr && dp == -1)
          dp = aut.ms_ind[i];
      }
      if (dp > -1)
        ac[acsel].pers.def_clothes = dp;
      else
        ac[acsel].pers.def_clothes = 0;

      // Generate properties
      for (int i = 0; i < aut.si_ind.Count; i++)
      {
        dx = aut.si_ind[i];
        // Type 0 gives val1 plus a random number from 0 to val2 - 1.
        if (aut.si_type[i] == 0) // normal
        {
          ac[acsel].pers.si[dx].Val = aut.si_val1[i] + ra1.Next(aut.si_val2[i]);
        }
        // Types 1 and 2 derive from another item. The cap is ax = val2 × 10, and pm is the
        // source's share of its maximum times ax × 0.666. With val2 5 and a share of 0.5, ax is 50
        // and pm is 16.65. A roll below 26 is added and the sum is divided by 10, so a roll of 20
        // gives 3. The value is then capped at ax.
        if (aut.si_type[i] == 1 || aut.si_type[i] == 2) // dependend, normal typram
        {
          ax = aut.si_val2[i] * 10;
          double pm = ac[acsel].pers.si[aut.si_val1[i]].Val / ac[acsel].pers.si[aut.si_val1[i]].max_val * ax * 0.666;

          ac[acsel].pers.si[dx].Val = (int)((pm + ra1.Next((int)((double)ax * 0.333 + 10))) / 10); // add random number more human type

          if (ac[acsel].pers.si[dx].Val > ax) ac[acsel].pers.si[dx].Val = ax;
          // Type 2 flips the sign on half of the rolls.
          if (aut.si_type[i] == 2 && ra1.Next(2) == 0) ac[acsel].pers.si[dx].Val *= -1; // negation
        }
      }

      ac[acsel].pers.relation = aut.name;

      // The roll is 0 to 98 and matches with ≤. With weights 40 and 60, a roll of 40 still selects
      // entry 0.
      ax = ra1.Next(99);
      dp = -1;
      nmr = 0;
      for (int i = 0; i < aut.imp_prob.Count; i++)
      {
        nmr += aut.imp_prob[i];
        if (ax <= nmr && dp == -1)
          dp = i;
      }
      // With no weight reached, the first entry is used.
      if (dp == -1 && aut.imp_prob.Count > 0)
        dp = 0;

      // The focus item gets the selected imp_ind value, or -1 when there are no weights.
      if (aut.focus_si != -1)
      {
        if (dp != -1)
          ac[acsel].pers.si[aut.focus_si].Val = aut.imp_ind[dp];
        else
          ac[acsel].pers.si[aut.focus_si].Val = -1;
      }

      this.ac[acsel].after_job = false;
    }

    public void AddCitizen(int ut_ind)
    {
      // Variant 0 uses the base actor. A positive variant uses the first clone of that base with
      // that variant.
      int acsel = ut[ut_ind].ac_ind;
      int si;
      int pom1 = ut[ut_ind].variant;
      if (pom1 == -1)
      {
        si = ra1.Next(ac[acsel].va.Count);
      }
      if (pom1 > 0)
      {
        acsel = -1;
        for (int i = 0; i < ac.Count; i++)
          if (acsel == -1 && ac[i].clone_of == ut[ut_ind].ac_ind && ac[i].variant == pom1) acsel = i;
      }

      GenerateCitizen(ut[ut_ind], acsel, ra1.Next(1000000));
      // The new citizen snapshots the generated actor's body and personality. It keeps the type's
      // variant value as is, even -1.
      cit.Add(new Citizen());
      cit[cit.Count - 1].bgen.Copy(ac[acsel].mod.bgen);
      cit[cit.Count - 1].pers.Copy(ac[acsel].pers);
      cit[cit.Count - 1].ut_ind = ut_ind;
      cit[cit.Count - 1].mast_ac = acsel;
      cit[cit.Count - 1].variant = ut[ut_ind].variant;
    }

    public int GetCitRank(int ac_ind)
    {
      // Returns the zero-based position of the actor's citizen among citizens with the same
      // master, or -1 when the actor has no citizen. For citizens 2, 5, 9 and cit_ind 5, the
      // result is 1. Setting i to cit.Count ends the loop early.
      int rval = -1;

      int cmast = ac[ac_ind].clone_org;

      if (ac[ac_ind].cit_ind != -1)
      {
        for (int i = 0; i < cit.Count; i++)
          if (cit[i].mast_ac == cmast)
          {
            rval++;
            if (ac[ac_ind].cit_ind == i) i = cit.Count;
          }
      }

      return rval;
    }

    public void ResetCitizen(int cit_ind, int acsel)
    {
      // Regenerates through the actor, then copies body and personality back into the existing
      // citizen entry.
      GenerateCitizen(ut[cit[cit_ind].ut_ind], acsel, ra1.Next(1000000));
      cit[cit_ind].bgen.Copy(ac[acsel].mod.bgen);
      cit[cit_ind].pers.Copy(ac[acsel].pers);
    }

    public void NewMinute(int min)
    {

    }

    #region Progress

    public void SaveProgress(BinaryWriter w)
    {
      // Layout: map_act, the player job count with one zero each, the citizen count, each
      // citizen's mast_ac, the full citizen records, the disabled list, four zeros and 55555.
      w.Write(map_act);
      w.Write(pj.Count);
      for (int i = 0; i < pj.Count; i++)
      {
        w.Write(0);// custom ids
      }

      // Master actor indexes come before the records, so a loader can seed each citizen from its
      // master before reading its record.
      w.Write(cit.Count);
      for (int i = 0; i < cit.Count; i++)
        w.Write(cit[i].mast_ac);

      for (int i = 0; i < cit.Count; i++)
        cit[i].SaveProgress(w);

      w.Write(disabled.Count);
      for (int i = 0; i < disabled.Count; i++)
        w.Write(disabled[i]);

      w.Write(0);
      w.Write(0);
      w.Write(0);
      w.Write(0);
      w.Write(55555);
    }

    public void LoadProgress(BinaryReader r, int act_map)
    {
      // Reads the SaveProgress layout in the same order. The player job entries are read and
      // discarded.
      map_act = r.ReadInt32();
      int pom = r.ReadInt32();
      for (int i = 0; i < pom; i++)
      {
        r.ReadInt32();
      }

      // Minimal part
      pom = r.ReadInt32();
      cit.Clear();
      for (int i = 0; i < pom; i++)
      {
        cit.Add(new Citizen(0, true));
        cit[i].mast_ac = r.ReadInt32();
      }
      for (int i = 0; i < cit.Count; i++)
      {
        // Each citizen starts from its master actor's personality and body data. LoadProgress then
        // reads the saved values over them.
        cit[i].pers.Copy(ac[cit[i].mast_ac].pers);
        cit[i].bgen.Copy(ac[cit[i].mast_ac].mod.bgen);

        if (cit[i].map_id == map_act) ac[cit[i].ac_ind].pers = cit[i].pers;
      }

      for (int i = 0; i < cit.Count; i++)
        cit[i].LoadProgress(r);

      pom = r.ReadInt32();
      disabled.Clear();
      for (int i = 0; i < pom; i++)
        disabled.Add(r.ReadInt32());

      r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      // The trailing marker is consumed but not compared.
      pom = r.ReadInt32();
    }

    public void Load(string uresp_dir, string sresp_dir)
    {
      // The lists are emptied first. A missing file leaves its lists empty. Paths are built by
      // concatenation, so both directories need a trailing separator.
      pj.Clear();
      ut.Clear();
      uj.Clear();

      int pom;
      // The file under sresp_dir holds count-prefixed player jobs followed by public types.
      if (System.IO.File.Exists(sresp_dir + "files\\jobsinfo.dat"))
      {
        using (FileStream fs = new FileStream(sresp_dir + "files\\jobsinfo.dat", FileMode.Open, FileAccess.Read))
        using (BinaryReader r = new BinaryReader(fs))
        {
          pom = r.ReadInt32();
          for (int i = 0; i < pom; i++)
          {
            pj.Add(new PlayerJob());
            pj[i].Load(r);
          }

          pom = r.ReadInt32();
          for (int i = 0; i < pom; i++)
          {
            ut.Add(new PublicType());
            ut[i].Load(r);
          }
        }
      }

      // The file with the same name under uresp_dir holds only count-prefixed public jobs.
      if (System.IO.File.Exists(uresp_dir + "files\\jobsinfo.dat"))
      {

        using (FileStream fs = new FileStream(uresp_dir + "files\\jobsinfo.dat", FileMode.Open, FileAccess.Read))
        using (BinaryReader r = new BinaryReader(fs))
        {
          pom = r.ReadInt32();
          for (int i = 0; i < pom; i++)
          {
            uj.Add(new PublicJob());
            uj[i].Load(r);
          }
        }
      }

    }
    #endregion

  }

  #endregion

  #region Citizen

  /// <summary>
  /// A pooled or placed resident. map_id -2 means pooled, and bc_pdef1 names its spot. time_last
  /// and time_stamp drive expiry.
  /// </summary>
  public class Citizen
  {
    public int ac_ind;
    public int sch_ind;
    public int comp_ind;
    public int ut_ind;
    public int mast_ac;
    public int variant;
    public int sync_to;
    public int anim;
    public Personality pers = new Personality();
    public BodyGen bgen = new BodyGen(10000);
    public int time_last;
    public int time_stamp;
    public int uj_ind = -1;
    public int map_id = -2;
    public int bc_pdef1 = -1;
    public bool force_hidden = false;
    public bool reset = false;

    public Citizen()
    {
    }

    public Citizen(int compid, bool vis)
    {
      comp_ind = compid;
    }

    /// <summary>
    /// Restores start values only for flags whose reset code equals the argument.
    /// </summary>
    public void ResetFlags(int reset)
    {
      for (int i = 0; i < pers.af.Count; i++)
        if (pers.af[i].reset == reset)
          pers.af[i].val = pers.af[i].start_val;
    }

    #region Prog

    /// <summary>
    /// Field order here is the save format, and LoadProgress reads it in the same order.
    /// Personality and body data are embedded mid-record, followed by three zero ints and four
    /// false booleans of padding.
    /// </summary>
    public void SaveProgress(BinaryWriter w)
    {
      w.Write(ac_ind);
      pers.SaveProgress(w);
      w.Write(sch_ind);
      w.Write(comp_ind);
      w.Write(ut_ind);
      w.Write(time_last);
      w.Write(time_stamp);
      w.Write(uj_ind);
      w.Write(sync_to);
      w.Write(anim);
      w.Write(map_id);
      w.Write(bc_pdef1);
      w.Write(mast_ac);
      w.Write(force_hidden);
      bgen.SaveProgress(w);
      w.Write(variant);
      w.Write(0);
      w.Write(0);
      w.Write(0);
      w.Write(false);
      w.Write(false);
      w.Write(false);
      w.Write(false);
    }

    public void LoadProgress(BinaryReader r)
    {
      ac_ind = r.ReadInt32();
      pers.LoadProgress(r);
      sch_ind = r.ReadInt32();
      comp_ind = r.ReadInt32();
      ut_ind = r.ReadInt32();
      time_last = r.ReadInt32();
      time_stamp = r.ReadInt32();
      uj_ind = r.ReadInt32();
      sync_to = r.ReadInt32();
      anim = r.ReadInt32();
      map_id = r.ReadInt32();
      bc_pdef1 = r.ReadInt32();
      mast_ac = r.ReadInt32();
      force_hidden = r.ReadBoolean();
      bgen.LoadProgress(r);
      variant = r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      r.ReadBoolean();
      r.ReadBoolean();
      r.ReadBoolean();
      r.ReadBoolean();
    }

    #endregion
  }

  #endregion

  #region PlayerJob

  public class PlayerJob
  {
    #region Data members

    public int targ_bc = 0; // job
    public string name = "new";
    public string descr = "";
    public int salary = 0;
    public int length = 0;
    public List<ScriptInfo> sscript = new List<ScriptInfo>();
    public List<ScriptInfo> escript = new List<ScriptInfo>();
    public string force_sch = "";

    #endregion

    /// <summary>
    /// Reads two count-prefixed script lists first, then the job fields. Skipped ints are read only
    /// to keep the stream aligned.
    /// </summary>
    public void Load(BinaryReader r)
    {
      sscript.Clear();
      escript.Clear();

      int df;
      df = r.ReadInt32();
      for (int i = 0; i < df; i++) sscript.Add(new ScriptInfo(r));

      df = r.ReadInt32();
      for (int i = 0; i < df; i++) escript.Add(new ScriptInfo(r));

      r.ReadInt32(); // was module name
      name = r.ReadString();
      descr = r.ReadString();
      salary = r.ReadInt32();

      length = r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();
      // targ_bc comes after three padding ints and before the forced schedule name.
      targ_bc = r.ReadInt32();
      force_sch = r.ReadString();
      r.ReadInt32();// was team index
      r.ReadInt32();
      r.ReadInt32();
      r.ReadInt32();// was teams number
      r.ReadInt32();
    }
  }

  #endregion

}
