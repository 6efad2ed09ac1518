namespace RPGView
{
    // Codes that the other files use as (int)E.M. Where no file fixes a value, a comment says so.

    public enum SystemPartType
    {
        NPC = 0,        // ActorInfo.type of characters
        SCN_OBJ = 1,    // scene objects
        PLCMT_OBJ = 2,  // placement objects
        PL = 3,         // only reaches unused src parameters
        COM = 4         // only reaches unused src parameters
    }

    public enum ChannelLocks
    {
        COMBAT = 2      // combat sets occupied = 2
    }

    public enum TEffectClass
    {
        MODIFIER = 1000,    // RPGMod maps ids 1000-1999 to body modifiers
        MOD_DISABLE = 2000  // and 2000-2999 to modifier sticks
    }

    public enum ExpirationType
    {
        T_SCN_STT = 1   // runtime clones start at 11 and count down daily to 1
    }

    public enum StatType
    {
        // Cats 1-6 are in use by other rules; no file fixes these two.
        RUN = 7,
        INRESO = 8
    }

    public enum StatWhich
    {
        // si_effect 5, 6 and 7 are taken; no file fixes these.
        HP_MOD = 8,
        MP_MOD = 9,
        COM_MOD = 10,
        OUT_NEURON = 11,
        TICLIFE = 12
    }

    public enum StatSource
    {
        ALL = 0         // as Personality passes to StatInfo.Load
    }

    public enum Tip
    {
        COMBAT = 3      // run_when 1, 2, 4 and 5 are taken
    }

    public enum HudPartType
    {
        HP_LIGHT = 0,   // joints of the hud model
        MP_LIGHT = 1,
        SPELL_0 = 17,   // meshes; 6 to 16 are the summon buttons
        SPELL_1 = 18,
        SPELL_2 = 19
    }

    public enum SetupType
    {
        SAN_PM = 1      // oe_type 0 is a stat option; no file fixes this one
    }

    public enum ActorType
    {
        DOER = 0        // the performer's slot in a spot
    }

    public enum CursorType
    {
        COMBAT = 2      // 0 and 1 are taken
    }

    public enum ChannelType
    {
        // Only reach unused src parameters.
        CHAT_CHANNEL = 0,
        BEH_CHANNEL = 1
    }

    public enum SchDepType
    {
        STATORS = 0     // an unused src parameter
    }

    public enum ScrSect
    {
        ALL = 0         // an unused src parameter
    }

    public enum StandardActionType
    {
        MP3 = -3        // im type 5 payload; scene changes use indices from 0
    }

    public partial class ActorInfo
    {
        public enum ActorType
        {
            TYPE_CUSTOMER = 0,      // clones are made with type 0
            TYPE_GLOBAL_BOT = 1     // non-zero: a runtime clone
        }

        public enum ScheduleStart
        {
            // Passed as an unused src.
            SCH_START_ALWAYS = 0,
            SCH_START_ALWAYS_REPLACE = 1
        }

        public static class ScriptCall
        {
            public const int COMMON_ACTIVE_CHECK = 0;
        }
    }
}
