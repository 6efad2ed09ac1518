namespace RPGView
{
    // Messages of talking and using things: a finished scored spot, a change of scene and the person
    // console.
    public partial class GameWindow
    {
        void TalkMessage(InternalMessager m)
        {
            switch (m.type)
            {
                case 4:
                    // SpotControl.FinishSpot: a menu spot of actor ind ended with a positive
                    // result multiplier
                    last_message = scene.ac[m.ind].pers.com_title + ": score " + scene.aspot.score * scene.aspot.res_multip;
                    break;
                case 5:
                    // "change scene": the scene's camera mode (InitMap and LoadScene set 1)
                    scene.camera_mode = m.ind;
                    break;
                case 8:
                    // "show pconsole": the person panel of actor ind
                    scene.ac[m.ind].FillPersDisp();
                    break;
            }
        }
    }
}
