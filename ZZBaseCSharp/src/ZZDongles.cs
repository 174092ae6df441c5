using System;
using System.Runtime.InteropServices;

using GarneVan;

namespace ZZBaseCSharp
{
    [ComVisible(true)]
    public class ZZDongle : IZZDongle
    {
        public ZZDongle()
        {
        }
        public string GetIdentifier()
        {
            try
            {
                return new Identifier().getIdentifier();
            }
            catch (DongleException e)
            {
                return "Error: " + e.error.ToString();
            }
        }
        
        public string GetDongleID()
        {
            
            try
            {
                // A new Dongle is created on every call, so results reflect the key as it is at
                // that moment.
                Dongle d = new Dongle(true);
                if(d!=null)
                    return d.DongleID;
            }
            catch (DongleException e)
            {
                return "Error: " + e.error.ToString();
            }
            return "";
        }
        public string GetModuleExpirationDate(UInt16 ModuleID)
        {
            
            try
            {
                Dongle d = new Dongle(true);
                if (d != null)
                {
                    DongleModule md = d.getDongleModule(ModuleID);
                    if (md != null)
                    {
                        // A zero hour count means the module expires on a date, so the date is
                        // returned; otherwise the remaining hours are returned as a plain number.
                        if(md.ExpirationHours==0)
                            return md.ExpirationDate.ToString();
                        else
                            return md.ExpirationHours.ToString();
                    }
                }
            }
            catch (DongleException e)
            {
                return "Error: " + e.error.ToString();
            }
            // An empty string means no error occurred but the module was not found.
            return "";
        }
        /// <summary>
        /// Any key error gives false, so callers cannot tell a missing key from a refused module.
        /// </summary>
        public bool CanUseDongleModule(UInt16 ModuleID)
        {
            try
            {
                Dongle d = new Dongle(true);
                if (d != null)
                    return d.CanUseDongleModule(ModuleID);
            }
            catch (DongleException)
            { }

            return false;
        }
    }
    [ComVisible(true)]
    public interface IZZDongle
    {
        /// <summary>
        /// Early-bound COM clients depend on the order of these members.
        /// </summary>
        bool CanUseDongleModule(UInt16 ModuleID);
        String GetDongleID();
        String GetModuleExpirationDate(UInt16 ModuleID);
        String GetIdentifier();
    }
}
