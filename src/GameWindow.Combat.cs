using System.Windows.Forms;

namespace RPGView
{
    public partial class GameWindow
    {
        // A breaks the mind of the enemy in focus (PlayerInfo.CombatControl reads key_pressed; the HUD's
        // mind-break button does the same).
        void CombatKey(Keys key)
        {
            if (key == Keys.A)
                scene.p.key_pressed = 'a';
        }
    }
}
