/*
 * Runs the example parts in order: 001, 003, then 004.
 */
namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Part001Example.Run();
            Part003Example.Run();
            Part004Example.Run();
        }
    }
}
