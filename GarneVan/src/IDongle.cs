/*
 * Defines the error type and data objects the dongle wrapper produces. DongleException carries a
 * DongleErrors code, DongleModule holds the state of one module, and DongleInfo gathers a key
 * serial with its modules. DongleInfo saves and loads itself as XML through XmlTools, either
 * encrypted with the Config key or plain.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace GarneVan
{
    public class DongleException : Exception
    {
        /// <summary>
        /// Dongle sets this for each failure; for some errors the message holds the native return
        /// code as text.
        /// </summary>
        public DongleErrors error;

        public DongleException(DongleErrors error)
            : base()
        {
            this.error = error;
        }

        public DongleException(DongleErrors error, string message)
            : base(message)
        {
            this.error = error;
        }
    }

    public enum DongleErrors
    {
        ERROR_DLL_NOT_FOUND,
        ERROR_NO_DONGLE_FOUND,
        ERROR_DONGLE_NOT_INITIALIZED,
        ERROR_BAD_VERIFY,
        ERROR_VERIFY,
        ERROR_OPENING_DONGLE,
        ERROR_CLOSING_DONGLE,
        ERROR_WRONG_MODULE_ID,
        ERROR_WRONG_USER_ID,
        ERROR_DECREASE_NOT_ALLWOED,
        ERROR_NO_IDENTIFIER
    }

    public interface IDongle
    {
    }

    public class DongleInfo
    {
        public string DongleSerial;
        public List<DongleModule> ActivatedModules;

        public DongleInfo()
        {
            ActivatedModules = new List<DongleModule>();
        }
        /// <summary>
        /// Save and Load use the encrypted form, and SaveForDongleTool and LoadFromDongleTool use
        /// plain XML, so a file must be read with the matching method.
        /// </summary>
        public void Save(string filename)
        {
            XmlTools.SerializeAndEncrypt<DongleInfo>(filename, this, Config.key_DongleInfo);
        }

        public void SaveForDongleTool(string filename)
        {
            XmlTools.Serialize<DongleInfo>(filename, this);
        }

        public static DongleInfo LoadFromDongleTool(string filename)
        {
            try
            {
                return XmlTools.Deserialize<DongleInfo>(filename);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Any exception is caught and gives null, so a missing file, a wrong key and bad XML all
        /// look the same to callers.
        /// </summary>
        public static DongleInfo Load(string filename)
        {
            try
            {
                return XmlTools.DeserializeAndDecrypt<DongleInfo>(filename, Config.key_DongleInfo);
            }
            catch
            {
                return null;
            }
        }
    }


    public class DongleModule
    {
        public int Id;
        public string Name;
        public bool Active;
        public string ArticleNr;
        public bool IsExpired = false;
        public bool isDemoModule;
        /// <summary>
        /// getDongleModule sets this only for demo modules that pass verification; otherwise it
        /// stays 0.
        /// </summary>
        public UInt16 RemainingExecutions;
        public DateTime ExpirationDate;
        public int ExpirationHours;

        /// <summary>
        /// Sets only Id, Name and Active; every other field keeps its default.
        /// </summary>
        public static DongleModule getDongleModul(int _id, string _name, bool _active)
        {
            DongleModule m = new DongleModule();
            m.Id = _id;
            m.Name = _name;
            m.Active = _active;
            return m;
        }


    }
}
