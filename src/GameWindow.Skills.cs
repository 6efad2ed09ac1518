namespace RPGView
{
    // The skill trees (SkillsWindow) over the game, opened by K; the game waits while it is open.
    public partial class GameWindow
    {
        public SkillsWindow skills;

        public bool SkillsOpen()
        {
            return skills != null && skills.Visible;
        }

        public void OpenSkills()
        {
            if (skills != null)
                skills.Dispose();
            skills = new SkillsWindow(scene.p.skill);
            skills.FormClosed += (s, e) => { Activate(); Focus(); };
            skills.Show(this);
        }

        // a word in the status line while skill points wait to be spent
        string SkillsStatus()
        {
            return scene.p.skillp_avail ? "Skill points to spend (K). " : "";
        }
    }
}
