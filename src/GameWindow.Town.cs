using System;
using System.Windows.Forms;

namespace RPGView
{
    // Player jobs (JobsInfo.pj): an offer waits for the player's answer in a QuestionForm over the game,
    // which waits meanwhile; a job taken runs its start scripts, and its end scripts run when the timed
    // effect running it ends. The scripts run on the scenario's dummy actor.
    public partial class GameWindow
    {
        public QuestionForm job_offer;

        public bool JobOfferOpen()
        {
            return job_offer != null && job_offer.Visible;
        }

        // p.im type 1: offers job ind; button 1 takes it
        public void OfferJob(int ind)
        {
            PlayerJob j = scene.p.job.pj[ind];
            Scene s = scene;
            QuestionForm q = new QuestionForm(gi.ascen.dir);
            q.q_txt = j.name + "\n" + j.descr + "\nSalary: " + j.salary + "\nLength: " + j.length;
            q.b1_txt = "Take the job";
            q.b2_txt = "No, thanks";
            q.FormClosed += (o, e) =>
            {
                if (q.return_but == 1 && scene == s)
                    s.p.ac_dummy.ApplyScripts(j.sscript, -1);
            };
            job_offer = q;
            q.Show(this);
        }

        // p.im type 3: the timed effect running job ind ended
        public void EndJob(int ind)
        {
            scene.p.ac_dummy.ApplyScripts(scene.p.job.pj[ind].escript, -1);
        }
    }
}
