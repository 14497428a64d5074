/*
 * Stands in for the add-in's web API (sign-in/user service), which is not rebuilt here.
 * Usage: UserService.exe <port> <token> <name> <email>
 * Serves that one user for that one token on 127.0.0.1:<port> (0 = a free port) until killed.
 */
using System;
using System.Threading;

namespace UserService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: UserService.exe <port> <token> <name> <email>");
                return 2;
            }

            var server = new UserServer(int.Parse(args[0]), args[1], args[2], args[3]);
            server.Start();
            Console.WriteLine("UserService listening on " + server.BaseAddress);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
