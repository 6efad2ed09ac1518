using System.Windows.Forms;
using Microsoft.DirectX;

namespace RPGView
{
    // The world map (scene.gm) while it is open, fast travel by waypoints and waiting.
    public partial class GameWindow
    {
        // The map's top left corner on the screen: GlobalMapControl.MousePosition takes the mouse
        // point less this offset, at 12.4 pixels a map unit (map x = pixel x / 12.4 + 2.3).
        public Vector3 map_offset = new Vector3(0, 0, 0);
        public const int WAIT_MIN = 60;
        private string map_text = "";     // the map panel's lines last put in the status line

        // The mouse over the open map: the site under it is named in the map's panel.
        bool MapMouseMove(int x, int y)
        {
            if (scene.gm.global_ind == -1)
                return false;
            scene.gm.MousePosition(new Vector3(x, y, 0), map_offset);
            return true;
        }

        // A click on the open map starts the travel to the site under it, or leaves the map after it.
        bool MapClick(int x, int y)
        {
            if (scene.gm.global_ind == -1)
                return false;
            scene.gm.MousePosition(new Vector3(x, y, 0), map_offset);
            // a journey may ask through the question window: the game window takes the keys back after it
            scene.p.qform.FormClosed -= QuestionClosed;
            scene.p.qform.FormClosed += QuestionClosed;
            scene.gm.MouseClick();
            return true;
        }

        void QuestionClosed(object sender, FormClosedEventArgs e)
        {
            // after the modal loop has ended, when the window can take the focus
            BeginInvoke(new MethodInvoker(() => { Activate(); Focus(); }));
        }

        // The map panel's lines in the status line while the map is open, when they change: a message
        // given meanwhile (the refusal of Esc) stays until then.
        void MapStatus()
        {
            if (scene.gm.global_ind == -1)
                return;
            string s = "";
            for (int i = 0; i < scene.gm.disp.td.Count; i++)
                if (scene.gm.disp.td[i].text != "")
                    s += (s == "" ? "" : "  ") + scene.gm.disp.td[i].text;
            if (s != map_text)
                last_message = map_text = s;
        }

        // While the map is open it takes the keys: Esc leaves it when it may be closed. Else F2..F4
        // keep the current place in waypoint 1..3, F6..F8 travel to waypoint 1..3, F11 waits.
        bool MapKey(Keys key)
        {
            if (scene.gm.global_ind != -1)
            {
                if (key == Keys.Escape)
                {
                    if (scene.gm.can_close)
                        scene.gm.EscapeMap();
                    else
                        last_message = "The map cannot be closed here: pick a place to go.";
                }
                return true;
            }
            if (key >= Keys.F2 && key <= Keys.F4)
                KeepWaypoint(key - Keys.F2);
            else if (key >= Keys.F6 && key <= Keys.F8)
                TravelToWaypoint(key - Keys.F6);
            else if (key == Keys.F11)
                Wait(WAIT_MIN);
            else
                return false;
            return true;
        }

        public void KeepWaypoint(int i)
        {
            if (!gi.ascen.can_fasttravel || i >= scene.tw.Count)
            {
                last_message = "No fast travel in this scenario.";
                return;
            }
            scene.FillWaypoint();
            scene.tw[i].Copy(scene.atw);
            last_message = string.Format("Waypoint {0}: {1}.", i + 1, scene.tw[i].name);
        }

        public void TravelToWaypoint(int i)
        {
            if (!gi.ascen.can_fasttravel || i >= scene.tw.Count)
                last_message = "No fast travel in this scenario.";
            else if (!scene.tw[i].assigned)
                last_message = string.Format("Waypoint {0} is empty.", i + 1);
            else
            {
                scene.TravelTo(i);
                last_message = string.Format("Travelled to {0}.", scene.tw[i].name);
            }
        }

        public void Wait(int min)
        {
            if (!gi.ascen.can_skiptime)
            {
                last_message = "No waiting in this scenario.";
                return;
            }
            scene.SkipTime(min, false);
            scene.JumpToTime();
            last_message = string.Format("Waited until {0}:{1:00}.", scene.time.h, scene.time.m);
        }
    }
}
