/*
 * Wraps a Rockey hardware key reached through a native entry point that a 32-bit or 64-bit DLL
 * supplies. The constructor finds a key, can switch to another key given by its hex ID, opens it,
 * runs checks and closes it again. Most later operations open the key lazily through openDongle
 * and close it only if they opened it, so nested calls share one open session through
 * _isDongleOpen and m_Handle. Unless checks are disabled, a timer repeats periodicCheck every 120
 * seconds and ends the process when a check fails. Module queries turn the key's module flags,
 * timers and counters into DongleModule and DongleInfo objects, and static helpers list keys
 * without an instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;
using System.Text;
using System.Security.Cryptography;
using System.Windows;
using System.Timers;

namespace GarneVan
{
    /// <summary>
    /// Every member shares the open flag and handle fields, and no member takes a lock, while the
    /// timer's Elapsed handler calls periodicCheck on a thread-pool thread.
    /// </summary>
    [ComVisible(true)]
    public class Dongle : IDongle
    {
        /// <summary>
        /// Both imports bind the same entry point with the same signature; Rockey below picks one
        /// by process bitness, so only the DLL matching the bitness is loaded.
        /// </summary>
        [DllImport("Ry4S.dll", EntryPoint = "Rockey")]
        private static extern UInt16 Rockey_32(UInt16 function, out UInt16 handle,
             out UInt32 lp1, out UInt32 lp2, out UInt16 p1, out UInt16 p2,
             out UInt16 p3, out UInt16 p4, ref byte buffer);

        [DllImport("Ry4S_X64.dll", EntryPoint = "Rockey")]
        private static extern UInt16 Rockey_64(UInt16 function, out UInt16 handle,
             out UInt32 lp1, out UInt32 lp2, out UInt16 p1, out UInt16 p2,
             out UInt16 p3, out UInt16 p4, ref byte buffer);


        [DllImport("kernel32.dll", EntryPoint = "IsDebuggerPresent")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsDebuggerPresent();

        /// <summary>
        /// Function codes passed as the first argument of Rockey.
        /// </summary>
        private const UInt16 RY_FIND = 1;
        private const UInt16 RY_FIND_NEXT = 2;
        private const UInt16 RY_OPEN = 3;
        private const UInt16 RY_CLOSE = 4;
        private const UInt16 RY_READ = 5;
        private const UInt16 RY_WRITE = 6;
        private const UInt16 RY_RANDOM = 7;
        private const UInt16 RY_SEED = 8;
        private const UInt16 RY_WRITE_USERID = 9;
        private const UInt16 RY_READ_USERID = 10;
        private const UInt16 RY_SET_MODULE = 11;
        private const UInt16 RY_CHECK_MODULE = 12;
        private const UInt16 RY_WRITE_ARITHMETIC = 13;
        private const UInt16 RY_CALCULATE1 = 14;
        private const UInt16 RY_CALCULATE2 = 15;
        private const UInt16 RY_CALCULATE3 = 16;
        private const UInt16 RY_DECREASE = 17;
        private const UInt16 RY_SET_TIMER_EX = 162;
        private const UInt16 RY_GET_TIMER_EX = 163;
        private const UInt16 RY_ADJUST_TIMER_EX = 164;

        /// <summary>
        /// Return codes of Rockey; this class tests only ERR_SUCCESS, ERR_NO_OPEN, ERR_DECREASE and
        /// ERR_AUTH_EXPIRED by name, and treats every other non-zero code as a failure.
        /// </summary>
        private const UInt16 ERR_SUCCESS = 0;
        private const UInt16 ERR_NO_ROCKEY = 3;
        private const UInt16 ERR_INVALID_PASSWORD = 4;
        private const UInt16 ERR_INVALID_PASSWORD_OR_ID = 5;
        private const UInt16 ERR_SETID = 6;
        private const UInt16 ERR_INVALID_ADDR_OR_SIZE = 7;
        private const UInt16 ERR_UNKNOWN_COMMAND = 8;
        private const UInt16 ERR_NOTBELEVEL3 = 9;
        private const UInt16 ERR_READ = 10;
        private const UInt16 ERR_WRITE = 11;
        private const UInt16 ERR_RANDOM = 12;
        private const UInt16 ERR_SEED = 13;
        private const UInt16 ERR_CALCULATE = 14;
        private const UInt16 ERR_NO_OPEN = 15;
        private const UInt16 ERR_OPEN_OVERFLOW = 16;
        private const UInt16 ERR_NOMORE = 17;
        private const UInt16 ERR_NEED_FIND = 18;
        private const UInt16 ERR_DECREASE = 19;
        private const UInt16 ERR_AR_BADCOMMAND = 20;
        private const UInt16 ERR_AR_UNKNOWN_OPCODE = 21;
        private const UInt16 ERR_AR_WRONGBEGIN = 22;
        private const UInt16 ERR_AR_WRONG_END = 23;
        private const UInt16 ERR_AR_VALUEOVERFLOW = 24;
        private const UInt16 ERR_TOOMUCHTHREAD = 25;
        private const UInt16 ERR_RECEIVE_NULL = 256;
        private const UInt16 ERR_UNKNOWN_SYSTEM = 258;
        private const UInt16 ERR_UNKNOWN = 65535;
        private const UInt16 ERR_JUST_TIMER = 50;
        private const UInt16 ERR_AUTH_TYPE = 231;
        private const UInt16 ERR_AUTH_VIRGIN = 232;
        private const UInt16 ERR_AUTH_EXPIRED = 233;

        /// <summary>
        /// getDongleModules requires the key's stored user ID to equal this value; UserID exposes
        /// it.
        /// </summary>
        private const UInt16 userID = 1;
        /// <summary>
        /// Eight uppercase hex digits of the found key ID, or the caller's dongleno text exactly as
        /// passed when it differs from that.
        /// </summary>
        private string _dongleID;
        /// <summary>
        /// Numeric key ID: openDongle opens by it, and highDongleBits and lowDongleBits split it
        /// for the check arithmetic.
        /// </summary>
        private UInt32 _dongleIDInt;
        /// <summary>
        /// Null while no periodic check runs; StartPeriodicCheck creates it once and
        /// StopPeriodicCheck clears it.
        /// </summary>
        private Timer periodicCheckTimer;

        /// <summary>
        /// Every native call goes through here. Callers load inputs such as passwords, module IDs
        /// or offsets into the out variables before the call, so each slot serves as both input and
        /// output. Any exception from the call, such as a missing DLL or entry point, becomes
        /// ERROR_DLL_NOT_FOUND, so load failures arrive as this exception while key failures arrive
        /// as return codes.
        /// </summary>
        private static UInt16 Rockey(UInt16 function, out UInt16 handle,
                out UInt32 lp1, out UInt32 lp2, out UInt16 p1, out UInt16 p2,
                out UInt16 p3, out UInt16 p4, ref byte buffer)
        {
            try
            {
                // A 64-bit process calls Ry4S_X64.dll and a 32-bit process calls Ry4S.dll.
                if( System.Environment.Is64BitProcess )
                    return Rockey_64(function, out handle, out lp1, out lp2, out p1, out p2, out p3, out p4, ref buffer);
                else
                    return Rockey_32(function, out handle, out lp1, out lp2, out p1, out p2, out p3, out p4, ref buffer);
            }
            catch (Exception)
            {
                throw new DongleException(DongleErrors.ERROR_DLL_NOT_FOUND);
            }
        }

        /// <summary>
        /// The default password pair, parsed from hex text on each access; a Dongle built with
        /// exactly this pair counts as an own key, and any other pair marks it foreign.
        /// </summary>
        private static UInt16 passw1 { get { return Convert.ToUInt16("0x1915", 16); } }
        private static UInt16 passw2 { get { return Convert.ToUInt16("0x2ADA", 16); } }
        private static UInt16 passw3 { get { return Convert.ToUInt16("0x0", 16); } }
        private static UInt16 passw4 { get { return Convert.ToUInt16("0x0", 16); } }

        /// <summary>
        /// Each overload forwards to the four-argument constructor, using a null key number, checks
        /// enabled and the default passwords for whatever it leaves out.
        /// </summary>
        public Dongle() : this(null, false, passw1, passw2) { }
        public Dongle(bool disablechecks) : this(null, disablechecks, passw1, passw2) { }
        public Dongle(string dongleno) : this(dongleno, false, passw1, passw2) { }
        public Dongle(string dongleno, bool disablechecks) : this(dongleno, disablechecks, passw1, passw2) { }
        public Dongle(UInt16 pass1, UInt16 pass2) : this(null, false, pass1, pass2) { }
        public Dongle(UInt16 pass1, UInt16 pass2, bool disablechecks) : this(null, disablechecks, pass1, pass2) { }
        /// <summary>
        /// getDongleModule treats an expiration date later than this as having no demo limit.
        /// </summary>
        public DateTime DateUnlimited = new DateTime(2100, 1, 1);

        /// <summary>
        /// Passwords openDongle sends; the constructor replaces them only for a non-default pair.
        /// </summary>
        private UInt16 _pass1 = passw1;
        private UInt16 _pass2 = passw2;
        /// <summary>
        /// Set by openDongle and cleared by closeDongle; it lets nested calls detect an already
        /// open key and leave closing to the outermost caller.
        /// </summary>
        private bool _isDongleOpen = false;
        /// <summary>
        /// When true, the constructor runs no checks and starts no timer, periodicCheck returns
        /// true at once, and getDongleModules skips its user-ID and seed checks.
        /// </summary>
        private bool _disablechecks = false;
        /// <summary>
        /// True for a non-default password pair; such keys skip the own-key checks, get the
        /// fixed-challenge test in periodicCheck, and are returned by getDongleModule without the
        /// algorithm comparison.
        /// </summary>
        private bool _foreignDongle = false;
        private string _dongleIDLong = null;
        /// <summary>
        /// Receives the handle from every Rockey call, because each call passes it as an out
        /// argument.
        /// </summary>
        private UInt16 m_Handle = 0;

        /// <summary>
        /// The find step throws ERROR_NO_DONGLE_FOUND when no key answers the password pair. The
        /// checks run inside try/finally, so the key is closed both after a failed check and on
        /// success; a constructed object therefore holds the key closed, and later calls reopen it.
        /// </summary>
        public Dongle(string dongleno, bool disablechecks, UInt16 pass1, UInt16 pass2)
        {
            
            _disablechecks = disablechecks;
            // Either value differing is enough; for example the default first password with
            // another second one still makes the key foreign and stores both given values.
            if (pass1 != passw1 || pass2 != passw2)
            {
                _foreignDongle = true;
                _pass1 = pass1;
                _pass2 = pass2;
            }

            UInt16 retcode;
            UInt16 h1 = 0;
            UInt16 h2 = 0;
            UInt16 h3 = 0;
            UInt16 h4 = 0;
            UInt32 dongle_id1 = 0;
            UInt32 dongle_id2 = 0;

            // Loads the password pair into the slots RY_FIND reads.
            h1 = pass1;
            h2 = pass2;
            h3 = passw3;
            h4 = passw4;

            // The native call reads and writes through a reference to the first element, so the
            // array must be large enough for whatever the function transfers.
            byte[] buffer = new byte[1024];

            // On success dongle_id1 holds the ID of the first key found.
            retcode = Rockey(RY_FIND, out this.m_Handle, out dongle_id1, out dongle_id2, out h1, out h2, out h3, out h4, ref buffer[0]);
            if (retcode != ERR_SUCCESS)
            {
                throw new DongleException(DongleErrors.ERROR_NO_DONGLE_FOUND);
            }
            // "X8" pads to eight uppercase hex digits; ID 0x1A2B3C gives "001A2B3C".
            _dongleID = dongle_id1.ToString("X8");
            _dongleIDInt = dongle_id1;
            _dongleIDLong = calculateLongSerialNo(dongle_id1);
            if (!string.IsNullOrEmpty(dongleno))
            {
                // A dongleno that differs from the found key selects that key instead: its ID and
                // long serial replace the found key's, and openDongle opens by _dongleIDInt.
                if (dongleno != _dongleID)
                {
                    // Non-hex text throws FormatException and more than eight hex digits throws
                    // OverflowException. The comparison above is exact, so "001a2b3c" counts as
                    // different from "001A2B3C", parses to the same number, and _dongleID keeps
                    // the lowercase text.
                    dongle_id1 = Convert.ToUInt32(dongleno, 16);
                    _dongleID = dongleno;
                    _dongleIDInt = dongle_id1;
                    _dongleIDLong = calculateLongSerialNo(dongle_id1);
                }
            }

            // Opens by _dongleIDInt; a failure throws ERROR_OPENING_DONGLE before the try, when
            // nothing is open to close.
            openDongle();
            try
            {
                if (!_disablechecks)
                {
                    if (!_foreignDongle)
                    {
                        // The key is already open here, so verifySeed leaves it open.
                        if (!verifySeed())
                            throw new DongleException(DongleErrors.ERROR_DONGLE_NOT_INITIALIZED, retcode.ToString());
                        dongle_id1 = 0;
                        retcode = Rockey(RY_CALCULATE1, out this.m_Handle, out dongle_id1, out dongle_id2, out h1, out h2, out h3, out h4, ref buffer[0]);
                        if (retcode == ERR_SUCCESS)
                        {
                            // h1 and h2 are formatted with "X2" and joined, then compared with the
                            // ID text; for example h1 = 0x1A2B and h2 = 0x3C4D give "1A2B3C4D",
                            // which matches the ID 0x1A2B3C4D.
                            if ((h1.ToString("X2") + h2.ToString("X2")) != _dongleID)
                                throw new DongleException(DongleErrors.ERROR_BAD_VERIFY);
                        }
                        else
                        {
                            throw new DongleException(DongleErrors.ERROR_VERIFY, retcode.ToString());
                        }
                    }

                    // Runs for own and foreign keys alike; periodicCheck always closes the key in
                    // its finally, so the outer finally below finds it already closed.
                    if (!periodicCheck())
                        throw new DongleException(DongleErrors.ERROR_VERIFY);
                    // The argument is in seconds, so the check repeats every two minutes.
                    StartPeriodicCheck(120);
                }
            }
            finally
            {
                closeDongle();
            }
        }


        /// <summary>
        /// Closes the key if an operation left it open when the object is collected.
        /// </summary>
        ~Dongle()
        {
            closeDongle();
        }

        /// <summary>
        /// Returns true only when this call opened the key and false when it was already open;
        /// callers keep that result to decide whether to close in their finally. A failure throws
        /// ERROR_OPENING_DONGLE carrying the native code.
        /// </summary>
        private bool openDongle()
        {
            if (!_isDongleOpen)
            {
                UInt16 retcode;
                UInt16 p1 = _pass1;
                UInt16 p2 = _pass2;
                UInt16 p3 = 0;
                UInt16 p4 = 0;
                UInt32 dongle_id1 = _dongleIDInt;
                UInt32 dongle_id2 = 0;
                byte[] buffer = new byte[1024];
                retcode = Rockey(RY_OPEN, out this.m_Handle, out dongle_id1, out dongle_id2, out p1, out p2, out p3, out p4, ref buffer[0]);
                if (retcode != ERR_SUCCESS)
                {
                    throw new DongleException(DongleErrors.ERROR_OPENING_DONGLE, retcode.ToString());
                }
                // The flag is set only after a successful open, so a failed open leaves later
                // calls free to try again.
                _isDongleOpen = true;
                return true;
            }
            else 
                return false;
        }

        /// <summary>
        /// Does nothing when the key is not open. ERR_NO_OPEN is accepted as a successful close.
        /// </summary>
        private void closeDongle()
        {
            if (_isDongleOpen)
            {
                UInt16 retcode = 0;
                UInt16 p1 = 0;
                UInt16 p2 = 0;
                UInt16 p3 = 0;
                UInt16 p4 = 0;
                UInt32 dongle_id1 = 0;
                UInt32 dongle_id2 = 0;
                byte[] buffer = new byte[1024];
                // Cleared before the call, so the object counts as closed even when the close
                // fails and throws below.
                _isDongleOpen = false;
                try
                {
                    retcode = Rockey(RY_CLOSE, out this.m_Handle, out dongle_id1, out dongle_id2, out p1, out p2, out p3, out p4, ref buffer[0]);
                }
                catch (Exception) { }//ignore error - may be already closed
                // retcode starts at 0, so when the Rockey call itself threw, this test passes and
                // nothing is rethrown.
                if (retcode != ERR_SUCCESS && retcode != ERR_NO_OPEN)
                {
                    throw new DongleException(DongleErrors.ERROR_CLOSING_DONGLE, retcode.ToString());
                }
            }
        }


        public string DongleID { get { return _dongleID; } }

        public string DongleIDLong { get { return _dongleIDLong; } }

        public uint UserID { get { return userID; } }

        /// <summary>
        /// Splits the numeric ID into 16-bit halves; ID 0x12345678 gives high 0x1234 and low
        /// 0x5678.
        /// </summary>
        public UInt16 highDongleBits { get { return (UInt16)(_dongleIDInt >> 16); } }
        public UInt16 lowDongleBits { get { return (UInt16)(_dongleIDInt & 0xFFFF); } }

        /// <summary>
        /// The interval is given in seconds and multiplied by 1000 for the timer. A call while a
        /// timer exists does nothing, even with another interval. Timer.Interval throws
        /// ArgumentException for values of zero or less, and the timer repeats because AutoReset
        /// defaults to true.
        /// </summary>
        public void StartPeriodicCheck(int Interval= 120)
        {
            if (periodicCheckTimer == null)
            {
                periodicCheckTimer = new System.Timers.Timer();
                periodicCheckTimer.Interval = Interval * 1000;
                periodicCheckTimer.Elapsed += new ElapsedEventHandler(PeriodicTimer_Elapsed);
                periodicCheckTimer.Start();
            }
        }

        public void StopPeriodicCheck()
        {
            if (periodicCheckTimer != null)
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the handler added by StartPeriodicCheck.
                periodicCheckTimer.Elapsed -= new ElapsedEventHandler(PeriodicTimer_Elapsed);
                periodicCheckTimer.Stop();
                // Clearing the field lets a later StartPeriodicCheck create a fresh timer.
                periodicCheckTimer = null;
            }
        }

        /// <summary>
        /// On a failed check, stops the timer first so no further checks fire, then shows a modal
        /// message that blocks this thread until dismissed, then kills the process; if Kill throws,
        /// the process exits with code -1553.
        /// </summary>
        void PeriodicTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if(!periodicCheck())
            {
                StopPeriodicCheck();
                MessageBox.Show("Dongle-Problem detected. Terminating now.");
                try
                {
                    Process.GetCurrentProcess().Kill();
                }
                catch
                {
                    Environment.Exit(-1553);
                    throw new System.ComponentModel.Win32Exception();
                }
            }
        }

        /// <summary>
        /// Returns true at once when checks are disabled; otherwise calls checkIt, opens the key
        /// and runs either the own-key checks or the foreign fixed-challenge test. A
        /// DongleException gives false, and other exceptions propagate. The finally closes the key
        /// unconditionally, so a caller that already had it open finds it closed afterwards.
        /// </summary>
        public bool periodicCheck()
        {
            if (_disablechecks)
                return true;
            checkIt();

            try
            {
                openDongle();
                if (!_foreignDongle)
                {
                    // Reads 15 bytes at offset 500, decoded as UTF-8, and requires exact equality
                    // with the fixed text; a failed read returns null and fails the comparison as
                    // well.
                    string usedat = readUserData(500, 15);
                    if (usedat != "Ralteto.GmbH")
                    {
                        return false;
                    }

                    if (!verifySeed())
                    {
                        return false;
                    }

                    UInt16 p1;
                    UInt16 p2;
                    UInt16 p3;
                    UInt16 p4;
                    // Builds a 32-bit challenge from two key random words, the first in the high
                    // half; 0x1234 and 0xABCD give 0x1234ABCD. getRandom returns 0 on failure, so
                    // a challenge is formed even then.
                    if (!getSeed(((UInt32)(getRandom()) << 16) + getRandom(), out p1, out p2, out p3, out p4))
                        return false;

                    // the maths
                    ulong r1 = (ulong)((ulong)p1 ^ (ulong)highDongleBits);
                    ulong r2 = (ulong)((ulong)p2 ^ (ulong)lowDongleBits);
                    // The following steps reuse variables, so their order matters: r1 becomes r1 &
                    // r2 before r2 is overwritten with r3 | r4, that OR uses r4 before r4 becomes
                    // r3 & low, and r3 is then derived from the new r4.
                    ulong r3 = (ulong)((ulong)p3 ^ (ulong)highDongleBits);
                    ulong r4 = (ulong)((ulong)p4 ^ (ulong)lowDongleBits);

                    //AND
                    r1 = r1 & r2;

                    //OR
                    r2 = r3 | r4;

                    //AND
                    r4 = r3 & lowDongleBits;
                    // This makes r3 the low ID bits that the old r3 lacks; with low 0x00FF and old
                    // r3 0x0F0F, r4 becomes 0x000F and r3 becomes 0x00F0.
                    r3 = r4 ^ lowDongleBits;

                    //XOR
                    r1 = r1 ^ lowDongleBits;

                    // The key's algorithm output must match all four expected words; each 16-bit
                    // output is widened to ulong for the comparison.
                    if (TestAlgorithm(out p1, out p2, out p3, out p4))
                    {
                        if (r1 == p1 && r2 == p2 && r3 == p3 && r4 == p4)
                            return true;
                    }
                }
                else
                {
                    UInt16 p1;
                    UInt16 p2;
                    UInt16 p3;
                    UInt16 p4;
                    // A foreign key passes only when its answer to this fixed challenge equals the
                    // four constants tested below exactly.
                    UInt32 response = 85;
                    if (!getSeed(response, out p1, out p2, out p3, out p4))
                        return false;
                    /// resp 	
                    ///  85   0x00005555  42907   0xA79B  12953   0x3299  14978   0x3A82  20756   0x5114 
                    if ( p1 == 42907 && p2 == 12953 && p3 == 14978 && p4 == 20756)
                        return true;
                }
            }
            catch( DongleException )
            {
                // Failures to open and DLL load failures both arrive as DongleException and turn
                // into false, and the finally still closes the key.
                return false;
            }
            finally
            {
                closeDongle();
            }
            // Reached when a check fails without returning earlier.
            return false;
        }

        /// <summary>
        /// A null module, meaning absent or failed verification, gives false. A demo module with
        /// executions left is usable even when Active is false; otherwise Active decides. IDs above
        /// 64 throw through getDongleModule.
        /// </summary>
        public bool CanUseDongleModule(UInt16 ModuleID)
        {
            DongleModule module = getDongleModule(ModuleID);
            if (module == null)
                return false;
            if (module.isDemoModule && module.RemainingExecutions > 0) //demo module executions left 
                return true;
            if (module.Active)  //module is active
                return true;
            return false;
        }

        /// <summary>
        /// Writes eight 16-bit fields in machine byte order (little-endian on x86 and x64): year at
        /// 0, month 2, day of week 4, day 6, hour 8, minute 10, second 12, millisecond 14. Each
        /// field takes the first two bytes of a four-byte int, so month 12 becomes bytes 0C 00. The
        /// buffer needs at least 16 bytes.
        /// </summary>
        public void DateTime_ToBuffer(DateTime date, ref byte[] buffer)
        {
            byte[] intbytes = new byte[4];
            int year = date.Year;
            int month = date.Month;
            int day = date.Day;
            int dayofweek = (int)date.DayOfWeek;
            int hour = date.Hour;
            int min = date.Minute;
            int second = date.Second;
            int milsec = date.Millisecond;

            intbytes = BitConverter.GetBytes(year);
            Buffer.BlockCopy(intbytes, 0, buffer, 0, 2);
            intbytes = BitConverter.GetBytes(month);
            Buffer.BlockCopy(intbytes, 0, buffer, 2, 2);
            intbytes = BitConverter.GetBytes(dayofweek);
            Buffer.BlockCopy(intbytes, 0, buffer, 4, 2);
            intbytes = BitConverter.GetBytes(day);
            Buffer.BlockCopy(intbytes, 0, buffer, 6, 2);
            intbytes = BitConverter.GetBytes(hour);
            Buffer.BlockCopy(intbytes, 0, buffer, 8, 2);
            intbytes = BitConverter.GetBytes(min);
            Buffer.BlockCopy(intbytes, 0, buffer, 10, 2);
            intbytes = BitConverter.GetBytes(second);
            Buffer.BlockCopy(intbytes, 0, buffer, 12, 2);
            intbytes = BitConverter.GetBytes(milsec);
            Buffer.BlockCopy(intbytes, 0, buffer, 14, 2);
        }

        /// <summary>
        /// Reads the layout DateTime_ToBuffer writes, skipping the day of week at offset 4; the
        /// DateTime constructor throws ArgumentOutOfRangeException for out-of-range fields such as
        /// month 0.
        /// </summary>
        private void DateTime_FromBuffer(byte[] buffer, ref DateTime date)
        {
            int year = BitConverter.ToInt16(buffer, 0);
            int month = BitConverter.ToInt16(buffer, 2);
            int day = BitConverter.ToInt16(buffer, 6);
            int hour = BitConverter.ToInt16(buffer, 8);
            int min = BitConverter.ToInt16(buffer, 10);
            int second = BitConverter.ToInt16(buffer, 12);
            int milsec = BitConverter.ToInt16(buffer, 14);
            date = new DateTime(year, month, day, hour, min, second, milsec);
        }

        /// <summary>
        /// Sends the current UTC time to the key's timer and returns the raw native code without
        /// throwing. It neither opens nor closes the key, so it relies on the caller having opened
        /// it, as getDongleModule does.
        /// </summary>
        public UInt16 AdjustDongleTimer()
        {
            DateTime now = DateTime.UtcNow;
            byte[] buffer = new byte[16];
            byte[] bufferout = new byte[1024];
            UInt16 password1 = _pass1;
            UInt16 password2 = _pass2;
            UInt16 dummy1 = 0, dummy2 = 0;
            UInt32 id = 0, lp2 = 0;
            DateTime_ToBuffer(now, ref buffer);
            // Only the first 12 bytes, year through minute, are copied; seconds and milliseconds
            // reach the key as zero.
            Buffer.BlockCopy(buffer, 0, bufferout, 0, 12);
            UInt16 error = Rockey(RY_ADJUST_TIMER_EX, out this.m_Handle, out id, out lp2, out password1, out password2, out dummy1, out dummy2, ref bufferout[0]);
            return error;
        }


        /// <summary>
        /// IDs above 64 throw, while 64 itself is accepted. An absent module gives null. An
        /// inactive module is returned at once with Active false. An active module has its timer
        /// read, then must pass a seed and algorithm verification before it is returned; a failed
        /// verification also gives null, so callers cannot tell it from an absent module.
        /// </summary>
        public DongleModule getDongleModule(UInt16 ModuleID)
        {
            if (ModuleID > 64)
                throw new DongleException(DongleErrors.ERROR_WRONG_MODULE_ID);

            bool isopen = openDongle();
            try
            {
                bool expirable = false;
                UInt16 retcode;
                UInt16 h1 = 0;
                UInt16 h2 = 0;
                UInt16 h3 = 0;
                UInt16 h4 = 0;
                UInt32 dongle_id1 = 0;
                UInt32 dongle_id2 = 0;
                byte[] buffer = new byte[1024];
                byte[] bufferdate = new byte[16];

                h1 = ModuleID;
                retcode = Rockey(RY_CHECK_MODULE, out this.m_Handle, out dongle_id1, out dongle_id2, out h1, out h2, out h3, out h4, ref buffer[0]);
                if (retcode == ERR_SUCCESS)
                {

                    DongleModule module = new DongleModule();
                    module.IsExpired = false;
                    module.Id = ModuleID;
                    // A non-zero h2 from RY_CHECK_MODULE means active; h3 equal to 1 on an active
                    // module marks it as a demo, and expirable keeps that flag for the execution
                    // count below.
                    module.Active = (h2 == 0) ? false : true;
                    module.isDemoModule = expirable = (h3 == 1 && module.Active) ? true : false;
                    if (module.Active)
                    {
                        // The native return code is ignored; the timer read follows either way.
                        AdjustDongleTimer();
                        // Clears only the first 16 bytes, the part the timer read fills.
                        Array.Clear(buffer, 0, 16);
                        retcode = Rockey(RY_GET_TIMER_EX, out this.m_Handle, out dongle_id1, out dongle_id2, out h1, out h2, out h3, out h4, ref buffer[0]);
                        //What is returned dependend on the authority level 
                        //Level1 dongle returns hours, level2 dongles aproximately 10 hours, level 3 dongles the expiration date
                        if (retcode == ERR_SUCCESS)
                        {
                            // Mode 1 stores a date. A date later than DateUnlimited clears the
                            // demo flag; a date in the future up to that limit keeps it; a date
                            // not in the future marks the module expired and inactive.
                            if (h3 == 1)  //very important but very tricky !!!
                            {
                                module.isDemoModule = true;
                                Buffer.BlockCopy(buffer, 0, bufferdate, 0, 14);
                                // Only 14 bytes are copied into the zeroed 16-byte array, so the
                                // parsed date always has 0 milliseconds.
                                DateTime_FromBuffer(bufferdate, ref module.ExpirationDate);
                                // Compared with local time, while AdjustDongleTimer sends UTC.
                                if (module.ExpirationDate.CompareTo(DateTime.Now) > 0)
                                {
                                    if (module.ExpirationDate.CompareTo(DateUnlimited) > 0)
                                        module.isDemoModule = false;
                                    else
                                        module.isDemoModule = true;
                                }
                                else
                                {
                                    module.IsExpired = true;
                                    module.Active = false;
                                }
                            }
                            else if ( h3 == 2 )
                            {
                                // Mode 2 stores an hour count in the first buffer byte; a positive
                                // count marks a demo, and zero leaves the flag as RY_CHECK_MODULE
                                // set it.
                                module.ExpirationHours = buffer[0];
                                if (module.ExpirationHours < 0)
                                {
                                    module.IsExpired = true;
                                    module.Active = false;
                                }
                                else if (module.ExpirationHours > 0)
                                    module.isDemoModule = true;
                            }
                        }
                        else
                        {
                            // A failed timer read makes the module inactive; ERR_AUTH_EXPIRED also
                            // marks it expired. Verification still follows.
                            if (retcode == ERR_AUTH_EXPIRED)
                                module.IsExpired = true;

                            module.Active = false;
                        }

                        // get remaining executions, but only if it is not a dependency license
                        UInt32 param = 0x04D6C119;
                        retcode = Rockey(RY_SEED, out this.m_Handle, out dongle_id1, out param, out h1, out h2, out h3, out h4, ref buffer[0]);
                        if (retcode == ERR_SUCCESS)
                        {
                            // Expected responses come from the seed output and the ID halves. For
                            // example, with h2 0x00F0, low 0x000F and h3 0x0F0F, h2 ^ low is
                            // 0x00FF, AND h3 gives resp2 0x000F, and resp3 is 0x0F0F.
                            UInt32 resp1 = (UInt32)(h1 ^ (ulong)highDongleBits ^ (ulong)(h4));
                            UInt32 resp2 = (UInt32)((h2 ^ (ulong)lowDongleBits) & h3);
                            UInt32 resp3 = (UInt32)(resp2 | h3);

                            // Loads the algorithm inputs: 16 and the module ID. The key must
                            // return h1, h2 and h4 equal to resp1, resp2 and resp3, while h3
                            // carries the remaining execution count.
                            dongle_id1 = 16;
                            param = ModuleID;
                            if (!_foreignDongle)
                            {
                                retcode = Rockey(RY_CALCULATE1, out this.m_Handle, out dongle_id1, out param, out h1, out h2, out h3, out h4, ref buffer[0]);
                                if (retcode == ERR_SUCCESS)
                                    if (h1 == resp1 && h2 == resp2 && h4 == resp3)
                                    {
                                        // The count is stored only for modules marked demo by
                                        // RY_CHECK_MODULE; otherwise RemainingExecutions stays 0.
                                        if (expirable)
                                        {
                                            module.RemainingExecutions = h3;
                                        }
                                        return module;
                                    }
                            }
                            else
                                return module;
                        }
                    }
                    else
                    {
                        return module; //module is not active at all or expired (expired = inactive)
                    }
                }
                else
                {
                    //module was not found = not present
                    return null;
                }
            }
            finally
            {
                if (isopen)
                    closeDongle(); //Close dongle only if this function leaves an open dongle ...
            }
            // Reached when the seed call or the algorithm comparison fails.
            return null;
        }



        /// <summary>
        /// Queries IDs 0 to modulecount - 1, each through getDongleModule, and collects the
        /// non-null results. With onlyWithName, only IDs that have a name are queried;
        /// getModuleName returns null for every ID of a foreign key, so that case gives an empty
        /// list. Exceptions from the checks or from getDongleModule propagate.
        /// </summary>
        public DongleInfo getDongleModules(bool onlyWithName, UInt16 modulecount= 64)
        {
            // The key stays open across the whole loop, so each nested call reuses this session
            // instead of opening and closing per module.
            bool isopen = openDongle();
            DongleInfo info = new DongleInfo();
            info.DongleSerial = DongleIDLong;
            try
            {
                UInt16 retcode;
                UInt16 h1 = 0;
                UInt16 h2 = 0;
                UInt16 h3 = 0;
                UInt16 h4 = 0;
                UInt32 dongle_id1 = 0;
                UInt32 dongle_id2 = 0;

                byte[] buffer = new byte[1024];

                //verify user
                if (!_disablechecks)
                {
                    // RY_READ_USERID returns the stored user ID in dongle_id1; a failure or a
                    // mismatch throws ERROR_WRONG_USER_ID.
                    retcode = Rockey(RY_READ_USERID, out this.m_Handle, out dongle_id1, out dongle_id2, out h1, out h2, out h3, out h4, ref buffer[0]);
                    if (retcode != ERR_SUCCESS || dongle_id1 != userID)
                    {
                        throw new DongleException(DongleErrors.ERROR_WRONG_USER_ID, retcode.ToString());
                    }

                    if (!verifySeed())
                        throw new DongleException(DongleErrors.ERROR_DONGLE_NOT_INITIALIZED, retcode.ToString());
                }


                // Replaces the long serial set above with the eight-digit ID.
                info.DongleSerial = DongleID;
                for (UInt16 i = 0; i < modulecount; i++)  //modules with name
                {
                    string modulename = getModuleName(i, _foreignDongle);
                    if (!string.IsNullOrEmpty(modulename) || !onlyWithName)
                    {
                        DongleModule module = getDongleModule(i);
                        if (module != null)
                        {
                            module.Name = modulename;
                            info.ActivatedModules.Add(module);
                        }
                    }
                }
            }
            finally
            {
                if (isopen)
                    closeDongle(); //Close dongle only if this function leaves an open dongle ...
            }

            return info;
        }

        /// <summary>
        /// Success gives true, ERR_DECREASE throws ERROR_DECREASE_NOT_ALLWOED, and any other code
        /// gives false. IDs above 64 throw before the key is touched.
        /// </summary>
        public bool decrementModule(UInt16 ModuleID)
        {
            if (ModuleID > 64)
                throw new DongleException(DongleErrors.ERROR_WRONG_MODULE_ID);
            bool isopen = openDongle();
            try
            {
                UInt16 retcode;
                UInt16 h1 = 0;
                UInt16 h2 = 0;
                UInt16 h3 = 0;
                UInt16 h4 = 0;
                UInt32 dongle_id1 = 0;
                UInt32 dongle_id2 = 0;
                byte[] buffer = new byte[1024];

                h1 = ModuleID;
                retcode = Rockey(RY_DECREASE, out this.m_Handle, out dongle_id1, out dongle_id2, out h1, out h2, out h3, out h4, ref buffer[0]);
                if (retcode == ERR_SUCCESS)
                {
                    return true;
                }
                else if (retcode == ERR_DECREASE)
                    throw new DongleException(DongleErrors.ERROR_DECREASE_NOT_ALLWOED);
            }
            finally
            {
                if (isopen)
                    closeDongle(); //Close dongle only if this function leaves an open dongle ...
            }
            return false;
        }

        /// <summary>
        /// Sends a fixed challenge and requires four fixed response words; any other answer or code
        /// gives false. It works whether the key is already open or not.
        /// </summary>
        private bool verifySeed()
        {
            bool isopen = openDongle();
            try
            {
                UInt16 retcode;
                UInt16 h1 = 0;
                UInt16 h2 = 0;
                UInt16 h3 = 0;
                UInt16 h4 = 0;
                UInt32 dongle_id1 = 0;
                UInt32 dongle_id2 = 0;
                byte[] buffer = new byte[1024];
                dongle_id2 = 0x04D6C779;
                retcode = Rockey(RY_SEED, out this.m_Handle, out dongle_id1, out dongle_id2, out h1, out h2, out h3, out h4, ref buffer[0]);
                if (retcode == ERR_SUCCESS)
                {
                    if (h1 == 0x2C77 && h2 == 0x5ED5 && h3 == 0xFA40 && h4 == 0xB34E)
                        return true;
                }
            }
            finally
            {
                if (isopen)
                    closeDongle(); //Close dongle only if this function leaves an open dongle ...
            }
            return false;
        }

        /// <summary>
        /// Sends inputValue as the challenge and returns the four response words through p1 to p4.
        /// On a false result those words hold whatever the native call left in them.
        /// </summary>
        public bool getSeed(UInt32 inputValue, out UInt16 p1, out UInt16 p2, out UInt16 p3, out UInt16 p4)
        {
            bool isopen = openDongle();
            try
            {
                UInt16 retcode;
                UInt32 dongle_id1 = 0;
                UInt32 dongle_id2 = inputValue;
                byte[] buffer = new byte[1024];
                retcode = Rockey(RY_SEED, out this.m_Handle, out dongle_id1, out dongle_id2, out p1, out p2, out p3, out p4, ref buffer[0]);
                if (retcode == ERR_SUCCESS)
                {
                    return true;
                }
            }
            finally
            {
                if (isopen)
                    closeDongle(); //Close dongle only if this function leaves an open dongle ...
            }
            return false;
        }






        /// <summary>
        /// Runs the key's first algorithm with 0x16 as input and returns its four output words.
        /// </summary>
        public bool TestAlgorithm(out UInt16 p1, out UInt16 p2, out UInt16 p3, out UInt16 p4)
        {
            bool isopen = openDongle();
            try
            {
                UInt16 retcode;
                UInt32 dongle_id1 = 0;
                UInt32 dongle_id2 = 0;
                byte[] buffer = new byte[1024];
                dongle_id1 = 0x16;
                retcode = Rockey(RY_CALCULATE1, out this.m_Handle, out dongle_id1, out dongle_id2, out p1, out p2, out p3, out p4, ref buffer[0]);
                if (retcode == ERR_SUCCESS)
                {
                    return true;
                }
            }
            finally
            {
                if (isopen)
                    closeDongle(); //Close dongle only if this function leaves an open dongle ...
            }
            return false;
        }

        /// <summary>
        /// The offset and length go to the key in h1 and h2, and length bytes of the buffer are
        /// decoded as UTF-8; a length over 1024 makes GetString throw ArgumentOutOfRangeException.
        /// A failed read gives null.
        /// </summary>
        public string readUserData(UInt16 offset, UInt16 length)
        {
            bool isopen = openDongle();
            try
            {
                UInt16 retcode;
                UInt16 h1 = 0;
                UInt16 h2 = 0;
                UInt16 h3 = 0;
                UInt16 h4 = 0;
                UInt32 dongle_id1 = 0;
                UInt32 dongle_id2 = 0;
                byte[] buffer = new byte[1024];
                h1 = offset;
                h2 = length;
                retcode = Rockey(RY_READ, out this.m_Handle, out dongle_id1, out dongle_id2, out h1, out h2, out h3, out h4, ref buffer[0]);
                if (retcode == ERR_SUCCESS)
                {
                    return System.Text.Encoding.UTF8.GetString(buffer, 0, length);
                }
            }
            finally
            {
                if (isopen)
                    closeDongle(); //Close dongle only if this function leaves an open dongle ...
            }
            return null;
        }



        /// <summary>
        /// Offsets above 500 give false without touching the key. h2 is the character count of
        /// values, which equals the UTF-8 byte count only for ASCII text. An empty string yields a
        /// zero-length array, so buffer[0] throws IndexOutOfRangeException, and null throws
        /// NullReferenceException.
        /// </summary>
        public bool writeUserData(UInt16 offset, string values)
        {
            if (offset > 500)
                return false;
            bool isopen = openDongle();
            try
            {
                UInt16 retcode;
                UInt16 h1 = 0;
                UInt16 h2 = 0;
                UInt16 h3 = 0;
                UInt16 h4 = 0;
                UInt32 dongle_id1 = 0;
                UInt32 dongle_id2 = 0;
                byte[] buffer = new byte[1024];
                h1 = offset;
                h2 = (UInt16)(values.Length);
                buffer = System.Text.Encoding.UTF8.GetBytes(values);
                retcode = Rockey(RY_WRITE, out this.m_Handle, out dongle_id1, out dongle_id2, out h1, out h2, out h3, out h4, ref buffer[0]);
                if (retcode == ERR_SUCCESS)
                {
                    return true;
                }
            }
            finally
            {
                if (isopen)
                    closeDongle(); //Close dongle only if this function leaves an open dongle ...
            }
            return false;
        }


        /// <summary>
        /// Returns the key's random word in h1, or 0 when the call fails, which looks the same as a
        /// random 0.
        /// </summary>
        public UInt16 getRandom()
        {
            bool isopen = openDongle();
            try
            {
                UInt16 retcode;
                UInt16 h1 = 0;
                UInt16 h2 = 0;
                UInt16 h3 = 0;
                UInt16 h4 = 0;
                UInt32 dongle_id1 = 0;
                UInt32 dongle_id2 = 0;
                byte[] buffer = new byte[1024];
                retcode = Rockey(RY_RANDOM, out this.m_Handle, out dongle_id1, out dongle_id2, out h1, out h2, out h3, out h4, ref buffer[0]);
                if (retcode == ERR_SUCCESS)
                {
                    return h1;
                }
            }
            finally
            {
                if (isopen)
                    closeDongle(); //Close dongle only if this function leaves an open dongle ...
            }
            return 0;
        }

        /// <summary>
        /// When isDebuggerOn is true, shows a message, kills the process, and falls back to
        /// Environment.Exit(-1553) if Kill throws.
        /// </summary>
        public static void checkIt()
        {
            if (isDebuggerOn)
            {
                MessageBox.Show("Debugger detected - Terminating now.");
                try
                {
                    Process.GetCurrentProcess().Kill();
                }
                catch
                {
                    Environment.Exit(-1553);
                    throw new System.ComponentModel.Win32Exception();
                }
            }
        }

        private static bool isDebuggerOn
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Finds the first key that answers the default passwords and returns its ID as eight hex
        /// digits, or null when none is found; it discards the handle and never opens the key.
        /// </summary>
        public static string getDongleFirstNo()
        {
            UInt16 retcode;
            UInt16 h1 = 0;
            UInt16 h2 = 0;
            UInt16 h3 = 0;
            UInt16 h4 = 0;
            UInt32 dongle_id1 = 0;
            UInt32 dongle_id2 = 0;
            byte[] buffer = new byte[1024];
            UInt16 handle;
            h1 = passw1;
            h2 = passw2;
            h3 = passw3;
            h4 = passw4;
            retcode = Rockey(RY_FIND, out handle, out dongle_id1, out dongle_id2, out h1, out h2, out h3, out h4, ref buffer[0]);

            if (retcode != ERR_SUCCESS)
                return null;

            return dongle_id1.ToString("X8");
        }

        public static List<string> AllDongleNumbers()
        {
            return AllDongleNumbers(passw1, passw2);
        }

        /// <summary>
        /// Calls RY_FIND, then RY_FIND_NEXT until a call fails, adding each found ID as eight hex
        /// digits. No key yields an empty list, and a missing DLL throws DongleException.
        /// </summary>
        public static List<string> AllDongleNumbers(UInt16 pass1, UInt16 pass2)
        {
            List<string> donglenos = new List<string>();
            UInt16[] handle = new UInt16[16];
            UInt16 retcode;
            UInt16 v1 = 0;
            UInt16 v2 = 0;
            UInt16 v3 = 0;
            UInt16 v4 = 0;
            UInt32 dongle_id1 = 0;
            UInt32 dongle_id2 = 0;
            byte[] buffer = new byte[1024];
            v1 = pass1;
            v2 = pass2;
            v3 = passw3;
            v4 = passw4;
            retcode = Rockey(RY_FIND, out handle[0], out dongle_id1, out dongle_id2, out v1, out v2, out v3, out v4, ref buffer[0]);
            if (retcode == ERR_SUCCESS)
            {
                donglenos.Add(dongle_id1.ToString("X8"));
            }
            int cur = 0;
            while (retcode == ERR_SUCCESS)
            {
                retcode = Rockey(RY_FIND_NEXT, out handle[cur], out dongle_id1, out dongle_id2, out v1, out v2, out v3, out v4, ref buffer[0]);
                if (retcode == ERR_SUCCESS)
                {
                    donglenos.Add(dongle_id1.ToString("X8"));
                }
                cur++;
            }

            return donglenos;
        }

        public static string getDongleModuleName(UInt16 moduleid, bool exocad= false)           
        {
            return getModuleName(moduleid, exocad);
        }



        /// <summary>
        /// Returns a fixed name for the listed IDs when the second argument is false; any other ID,
        /// or true, gives null, which getDongleModules uses to skip modules when onlyWithName is
        /// set.
        /// </summary>
        static string getModuleName(UInt16 moduleid, bool exocad = false)
        {
            if (!exocad)
            {
                switch (moduleid)
                {
                    case 0: return "Modifier-Basic";
                    case 1: return "Modifier-Mock-Up";
                    case 2: return "Modifier-Articulator";
                    case 3: return "Modifier-Prosthesic";
                    case 4: return "Modifier-Orthodontic";
                    case 5: return "Modifier-Bite Splints";
                    case 6: return "Modifier-Eggshell temporary";
                    case 7: return "Modifier-Partial framework";
                    case 8: return "Modifier-TeethLibrary";
                    case 9: return "Modifier-ModelLibrary";
                    case 10: return "Modifier-Model Creator";
                    case 11: return "Modifier-Education";
                    case 12: return "Modifier-Free Form";
                    case 13: return "Modifier-Tray";

                    case 20: return "Nesting";

                    //Implantology
                    case 40: return "Implant Planner - Viewer Only (not required)";
                    case 41: return "Implant Planner - Basic module";
                    case 42: return "Implant Planner - Surgical Guide module";
                    case 43: return "Implant Planner - STL module";
                    case 44: return "Implant Planner - Tray module";

                    case 50: return "Scan";

                    default: return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Rotates a 16-bit value left by shift mod 16. For 0x8001 rotated by 3: 0x8001 &lt;&lt; 3
        /// is 0x40008, 0x8001 &gt;&gt; 13 is 0x4, and the OR cast to 16 bits gives 0x000C. A shift
        /// of 0 returns the value unchanged.
        /// </summary>
        private static UInt16 LeftShift(UInt16 value, UInt16 shift)
        {
            shift &= 0xF;
            return (UInt16)(value << shift | value >> (16 - shift));
        }

        /// <summary>
        /// Builds a 22-character serial: the eight hex digits of the ID, a dash, four hex digits
        /// from a rotated and XORed mix of the ID's halves, a dash, and eight hex digits from a
        /// SHA-1 of the ID and that mix. The high half comes from integer division by 0xFFFF.
        /// </summary>
        private string calculateLongSerialNo(UInt32 serial)
        {
            string serialStr = serial.ToString("X8");
            UInt16 lowWord = (UInt16)serial;
            UInt16 highWord = (UInt16)(serial / 0xFFFF);
            UInt16 magic = 2;
            lowWord = LeftShift(lowWord, 3);
            UInt16 tmp = (UInt16)(magic ^ lowWord);
            tmp = LeftShift(tmp, 6);
            highWord = LeftShift(highWord, 2);
            tmp ^= highWord;
            tmp = LeftShift(tmp, 1);
            // Bytes come out in machine order, so on little-endian machines tmp 0x1234 prints as
            // "3412".
            byte[] tmpArr = BitConverter.GetBytes(tmp);
            string tmpStr = "";
            foreach (byte b in tmpArr)
            {
                tmpStr += b.ToString("X2");
            }


            // The hash input is six bytes: four of the serial followed by the two of tmp.
            byte[] llArr = BitConverter.GetBytes(serial);

            byte[] hash = new byte[llArr.Length + tmpArr.Length];
            llArr.CopyTo(hash, 0);
            tmpArr.CopyTo(hash, llArr.Length);
            var sha = new SHA1CryptoServiceProvider();
            byte[] hashBuf = sha.ComputeHash(hash);
            string hashStr = "";
            byte what = 0x13;
            byte cnt = 0;
            // cnt is 0, so what stays 0x13.
            what = (byte)((what + cnt) % 256);
            // Takes hash bytes 9, 8, 7 and 6 in that order, each XORed with 0x13, giving eight hex
            // digits.
            for (int i = 9; i > 5; i--)
            {
                byte t = (byte)(hashBuf[i] ^ what);
                hashStr += t.ToString("X2");
            }

            string longSerial = serialStr + "-" + tmpStr + "-" + hashStr;
            return longSerial;
        }
    }
}
