using System;

using ZZBaseCSharp;

namespace Example
{
    /// <summary>
    /// Plays a COM client of ZZDongle: it creates the class, calls it through IZZDongle only and
    /// prints what it answers for the module IDs given on the command line.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            IZZDongle dongle = new ZZDongle();
            Console.WriteLine("Identifier: " + dongle.GetIdentifier());
            Console.WriteLine("Dongle ID: " + dongle.GetDongleID());
            foreach (string arg in args)
            {
                UInt16 module = UInt16.Parse(arg);
                Console.WriteLine("Module " + module + ": can use " + dongle.CanUseDongleModule(module)
                    + ", expires '" + dongle.GetModuleExpirationDate(module) + "'");
            }
        }
    }
}
