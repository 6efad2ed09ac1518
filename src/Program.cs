using System;

namespace RPGView
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
        }
    }
}
