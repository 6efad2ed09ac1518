using System.Collections.Generic;

namespace RPGView
{
    /// <summary>
    /// One pending communication request. type and ind at -1 mark it empty.
    /// </summary>
    public class InternalMessager
    {
        public int type = -1; //type of communication: script, chat (0 / 1)
        public int ind = -1; //person wich wants to communicate
        public string msg = ""; //additional message when communication is from chat
        public List<ScriptInfo> script = new List<ScriptInfo>(); //message communicated through scripts

        public InternalMessager(int ctype, int cind) {
            type = ctype;
            ind = cind;
        }

        public InternalMessager(int ctype, int cind, string cmsg) {
            type = ctype;
            ind = cind;
            msg = cmsg;
        }

        public InternalMessager(int ctype, int cind, List<ScriptInfo> iscript) {
            type = ctype;
            ind = cind;
            script.Clear();
            // A new list is built, so later adding to or removing from the caller's list does not
            // change this one.
            for (int i = 0; i < iscript.Count; i++)
                script.Add(new ScriptInfo(iscript[i]));
        }

        public void Clear() {
            // msg and script are left as they are.
            type = -1;
            ind = -1;
        }
    }
}
