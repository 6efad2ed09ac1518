using System;
using System.Windows.Forms;
using Microsoft.DirectX;

namespace RPGView
{
    // Duels (DuelingAI, p.duel): the keys lead fighter 0, the camera looks at the ring from the side, the
    // status line shows both fighters' health.
    public partial class GameWindow
    {
        public bool duel_view = false;      // set by the duel's scene message (InitDuel), kept while the duel is on

        // im type 5: -3 (StandardActionType.MP3) is the duel's view
        void SceneMessage(int ind)
        {
            if (ind == (int)StandardActionType.MP3)
                duel_view = true;
        }

        // Any key counts for any_key (ending the duel after its results); the duel keys lead fighter 0.
        // True when the duel took the key.
        bool DuelKey(Keys key)
        {
            DuelingAI d = scene.p.duel;
            if (!d.is_on)
                return false;
            d.any_key = true;
            if (key == Keys.Right)
                d.Key_Forward();
            else if (key == Keys.Left)
                d.Key_Backward();
            else if (key == Keys.Down)
                d.Key_Crouch();
            else if (key == Keys.Up)
                d.Key_StopMove();
            else if (key == Keys.Space)
                d.Key_Block();
            else if (key == Keys.Z)
                d.Key_AttackUp();
            else if (key == Keys.X)
                d.Key_AttackDown();
            else
                return false;
            return true;
        }

        // Letting go of a move key stops the fighter (if it still walks).
        public void KeyUpAt(Keys key)
        {
            if (scene != null && scene.p.duel.is_on && (key == Keys.Right || key == Keys.Left) && scene.p.duel.p[0].act_speed != 0)
                scene.p.duel.Key_StopMove();
        }

        // From the ring's side at cpos, turned by crot: fighter 0 (at -y on the ring's axis) on the left.
        bool DuelCamera()
        {
            DuelingAI d = scene.p.duel;
            if (!d.is_on)
                duel_view = false;
            if (!duel_view)
                return false;
            Matrix ring = Matrix.RotationZ(d.crot.Z) * Matrix.Translation(d.cpos);
            Vector3 at = Vector3.TransformCoordinate(new Vector3(0, 0, -1.2f), ring);
            Vector3 eye = Vector3.TransformCoordinate(new Vector3(16, 0, -5), ring);
            device.Transform.View = Matrix.LookAtLH(eye, at, new Vector3(0, 0, -1));
            device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI / 4, (float)Bounds.Width / Bounds.Height, 0.5f, 1000f);
            return true;
        }

        // "Wren 60 : Dorn 100", then who won and, once the results may end, the call for a key
        string DuelStatus()
        {
            DuelingAI d = scene.p.duel;
            if (!d.is_on)
                return "";
            string s = d.p[0].name + " " + d.p[0].dval.health + " : " + d.p[1].name + " " + d.p[1].dval.health + "   ";
            if (d.duel_phase == 1 && d.p[0].phase == 15)
                s += d.p[0].name + " won: Z spares, X executes.   ";
            else if (d.duel_phase >= 1)
                s += (d.p[0].dval.health > 0 ? d.p[0].name : d.p[1].name) + " won.   ";
            if (d.duel_phase == 2 && d.p[0].timer <= 0)
                s += "Press a key.   ";
            return s;
        }

        // the arrow keys come to OnKeyDown instead of moving the focus
        protected override bool IsInputKey(Keys key)
        {
            return key == Keys.Left || key == Keys.Right || key == Keys.Up || key == Keys.Down || base.IsInputKey(key);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            KeyUpAt(e.KeyCode);
        }
    }
}
