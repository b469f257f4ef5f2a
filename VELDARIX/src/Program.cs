/*
 * Creates the game, runs it, and disposes it on exit.
 */
namespace VELDARIX
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (Game game = new Game())
            {
                game.Run();
            }

        }
    }
}
