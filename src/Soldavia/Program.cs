using System;

namespace Soldavia
{
#if WINDOWS || XBOX
    static class Program
    {
        public static Logger log;
        public static bool debugging = true;
        /// <summary>
        /// Главная точка входа приложения.
        /// </summary>
        static void Main(string[] args)
        {
            log = new Logger("log.txt", false);
            Random rnd = new Random();
            int kek = rnd.Next(2);
            if (kek == 1)
            {
                log.Log("Дракон тут!");
                System.Diagnostics.Trace.WriteLine("Дракон тут!");
                System.Diagnostics.Debug.WriteLine("Дракон тут!");
            }
            using (Game1 game = new Game1())
            {
                game.Run();
            }
            log.Log("--------------------------- Log end ---------------------------");
        }
    }
#endif
}
