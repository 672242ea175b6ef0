/*
 * Entry point that hands all command-line arguments to the optimizer.
 */
namespace pdftool
{
    class Program
    {
        static void Main(string[] args)
        {
            optimizer.Optimizer opt = new optimizer.Optimizer();
            opt.run(args);
        }
    }
}
