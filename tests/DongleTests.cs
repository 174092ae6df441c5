using System;
using System.IO;
using GarneVan;
using Xunit;
using ZZBaseCSharp;

namespace Tests
{
    /// <summary>
    /// Runs Dongle and ZZDongle on the key library's stand-in (stubs/ry4s). All tests that plug
    /// keys stay in this class, so they never run at the same time.
    /// </summary>
    public class DongleTests
    {
        const string Key = "key 0x1A2B3C4D 0x1915 0x2ADA 1";

        /// <summary>
        /// RY4S_KEYS is process-wide, which is why every key-plugging test stays in this one class,
        /// where they run one after another.
        /// </summary>
        static void plug(params string[] lines)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            Environment.SetEnvironmentVariable("RY4S_KEYS", file);
        }

        static void unplug()
        {
            // Setting the variable to null removes it, so no key is found.
            Environment.SetEnvironmentVariable("RY4S_KEYS", null);
        }

        [Fact]
        public void ListsPluggedKeys()
        {
            plug("key 0x00000001 0x1915 0x2ADA 1", "key 0x00000002 0x1915 0x2ADA 1");
            Assert.Equal(new[] { "00000001", "00000002" }, Dongle.AllDongleNumbers());
            // The first number follows the line order of the keys file.
            Assert.Equal("00000001", Dongle.getDongleFirstNo());
            unplug();
            Assert.Empty(Dongle.AllDongleNumbers());
            Assert.Null(Dongle.getDongleFirstNo());
        }

        [Fact]
        public void GetDongleIDGivesKeyIDOrError()
        {
            plug(Key);
            Assert.Equal("1A2B3C4D", new ZZDongle().GetDongleID());
            unplug();
            // With no key, the error comes back as text prefixed with "Error: " instead of being
            // thrown.
            Assert.Equal("Error: ERROR_NO_DONGLE_FOUND", new ZZDongle().GetDongleID());
        }

        [Fact]
        public void ChecksRefuseStandInKey()
        {
            plug(Key);
            // Every other test passes true to the constructor; without it this key is refused.
            Assert.Equal(DongleErrors.ERROR_DONGLE_NOT_INITIALIZED, Assert.Throws<DongleException>(() => new Dongle()).error);
        }

        [Fact]
        public void DongleIDLongFollowsCalculateLongSerialNo()
        {
            // 0x00010000 / 0xFFFF gives a high word of 1: check word 0x0108, hash bytes by hand.
            plug("key 0x00010000 0x1915 0x2ADA 1");
            Assert.Equal("00010000-0801-03168D2F", new Dongle(true).DongleIDLong);
        }

        [Fact]
        public void DonglenoSelectsThatKey()
        {
            plug(Key, "key 0x00010000 0x1915 0x2ADA 1", "memory 0 42");
            Dongle d = new Dongle("00010000", true);
            Assert.Equal("00010000", d.DongleID);
            Assert.Equal("00010000-0801-03168D2F", d.DongleIDLong);
            Assert.Equal("B", d.readUserData(0, 1));
        }

        [Fact]
        public void UserDataIsKeptOnTheKey()
        {
            plug(Key);
            // Each call uses a fresh Dongle, so the data must live on the key, not in the
            // instance; offset 501 is refused by returning false.
            Assert.True(new Dongle(true).writeUserData(10, "hello"));
            Assert.Equal("hello", new Dongle(true).readUserData(10, 5));
            Assert.False(new Dongle(true).writeUserData(501, "x"));
        }

        [Fact]
        public void DecrementModuleUntilRefused()
        {
            plug(Key, "module 3 2 1");
            Dongle d = new Dongle(true);
            Assert.True(d.decrementModule(3));
            Assert.True(d.decrementModule(3));
            // Once decrements run out, the error is ERROR_DECREASE_NOT_ALLWOED, while ID 65 fails
            // earlier with ERROR_WRONG_MODULE_ID.
            Assert.Equal(DongleErrors.ERROR_DECREASE_NOT_ALLWOED, Assert.Throws<DongleException>(() => d.decrementModule(3)).error);
            Assert.Equal(DongleErrors.ERROR_WRONG_MODULE_ID, Assert.Throws<DongleException>(() => d.decrementModule(65)).error);
        }

        [Fact]
        public void GetDongleModulesListsNamedModulesButNotRefusedOnes()
        {
            plug(Key, "module 0 10 1");
            DongleInfo info = new Dongle(true).getDongleModules(true);
            Assert.Equal("1A2B3C4D", info.DongleSerial);
            // 21 IDs have names; module 0 is active, and the stand-in's refusal leaves it out.
            Assert.Equal(20, info.ActivatedModules.Count);
            Assert.DoesNotContain(info.ActivatedModules, m => m.Id == 0 || m.Active);
            Assert.Equal("Nesting", info.ActivatedModules.Find(m => m.Id == 20).Name);
        }

        [Fact]
        public void ZZDongleRefusesActiveModule()
        {
            plug(Key, "module 0 10 1");
            ZZDongle z = new ZZDongle();
            Assert.False(z.CanUseDongleModule(0));
            // A refused module gives an empty date, but an invalid ID gives error text.
            Assert.Equal("", z.GetModuleExpirationDate(0));
            Assert.Equal("Error: ERROR_WRONG_MODULE_ID", z.GetModuleExpirationDate(65));
        }

        [Fact]
        public void GetIdentifierIsStable()
        {
            string id = new ZZDongle().GetIdentifier();
            Assert.DoesNotContain("Error", id);
            Assert.Equal(id, new ZZDongle().GetIdentifier());
        }
    }
}
