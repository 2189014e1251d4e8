// Stand-in for the CMS's web server (IIS): listens on localhost and hands each request to ASP.NET in the web root.
using System;
using System.IO;
using System.Threading;
using System.Web.Hosting;

namespace SitecoreHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SitecoreHost.exe <web root> <prefix, e.g. http://localhost:5080/>");
                return 2;
            }

            var root = Path.GetFullPath(args[0]);
            var bridge = (Bridge)ApplicationHost.CreateApplicationHost(typeof(Bridge), "/", root);
            bridge.Start(args[1]);
            Console.WriteLine("Site listening on " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
