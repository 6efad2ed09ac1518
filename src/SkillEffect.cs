/*
 * Pairs an effect index with its value; SkillsData keeps these in its effect list.
 */
namespace RPGView
{
    public class SkillEffect
    {
        public int ind = 0;
        public int val = 0;

        public SkillEffect()
        {
        }

        public SkillEffect(int ind, int val)
        {
            this.ind = ind;
            this.val = val;
        }
    }
}
