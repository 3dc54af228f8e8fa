namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Part003Example.Run();
        }
    }
}
