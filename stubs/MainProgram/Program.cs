// Stand-in for the main program that the updater starts when it is done:
// it says that it was started, with its arguments and folder, and exits.
using System;

static class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("MainProgram started with [{0}] in {1}", string.Join(" ", args), AppDomain.CurrentDomain.BaseDirectory);
    }
}
