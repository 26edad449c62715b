/*
 * Checks DataStore's change tracking: which sets, removes and rollbacks raise PropertyChanged and
 * in what order, which keys Changes and Commit take for a name, and how Begin, with or without a
 * scope, resets what HasChanges and HasActiveChanges count.
 */
using System.Collections.Generic;
using SELROVIA.Config.Data;
using Xunit;

namespace SELROVIA.Tests
{
    public class DataStoreTests
    {
        /// <summary>
        /// Records each PropertyChanged name in order from the moment of the call, so notifications
        /// raised earlier are not in the list.
        /// </summary>
        private static List<string> Watch(DataStore store)
        {
            var seen = new List<string>();
            store.PropertyChanged += (s, e) => seen.Add(e.PropertyName);
            return seen;
        }

        [Fact]
        public void SetNotifiesOnlyARealChangeAndChangesKeepFirstChangedOrder()
        {
            var store = new DataStore();
            var seen = Watch(store);

            // An unset key returns the given default, and reading it raises nothing.
            Assert.Equal(7, store.GetInteger("Uart_1_Baudrate", 7));
            store.SetInteger("Uart_1_Baudrate", 9600);
            // Setting the same value again raises nothing: the list holds only the first set's key
            // and the two flags.
            store.SetInteger("Uart_1_Baudrate", 9600);
            Assert.Equal(new[] { "Uart_1_Baudrate", "HasChanges", "HasActiveChanges" }, seen);

            store.SetText("Model", "MRU");
            store.SetBool("Uart_1_Parity", true);
            store.SetInteger("Uart_1_Baudrate", 19200);
            // Baudrate stays first although it was changed again last, so the order is that of
            // first change.
            Assert.Equal(new[] { "Uart_1_Baudrate", "Model", "Uart_1_Parity" }, store.Changes(null));

            // A key set back to its unchanged value is no change any more.
            store.Begin();
            store.SetText("Model", "X");
            store.SetText("Model", "MRU");
            Assert.Empty(store.Changes(null));
            Assert.False(store.HasChanges);
        }

        [Fact]
        public void CommitAndChangesTakeOnlyKeysUnderTheName()
        {
            var store = new DataStore();
            store.SetInteger("Uart_2_Protocol", 1);
            store.SetInteger("Uart_21_Protocol", 1);
            store.SetInteger("Uart_2", 1);
            store.SetDouble("Uart_2_CustomProtocol_1_Scale", 1.5);

            // Uart_21_Protocol is left out although it starts with "Uart_2": only the name itself
            // and keys under "Uart_2_" match.
            Assert.Equal(new[] { "Uart_2_Protocol", "Uart_2", "Uart_2_CustomProtocol_1_Scale" }, store.Changes("Uart_2"));

            // Commit keeps the committed values; only the Uart_21 change is left outstanding.
            store.Commit("Uart_2");
            Assert.Equal(new[] { "Uart_21_Protocol" }, store.Changes(null));
            Assert.Equal(1.5, store.GetDouble("Uart_2_CustomProtocol_1_Scale", 0));
        }

        [Fact]
        public void HasActiveChangesLooksOnlyUnderTheScopeOfBegin()
        {
            var store = new DataStore();
            store.SetInteger("Ethernet_1_Port", 502);
            store.SetText("Model", "MRU");
            // The scoped Begin leaves the earlier changes counted by HasChanges, while
            // HasActiveChanges, limited to Ethernet_1, reads false.
            store.Begin("Ethernet_1");
            Assert.True(store.HasChanges);
            Assert.False(store.HasActiveChanges);

            // Ethernet_10 is outside the Ethernet_1 scope, as Uart_21 was outside Uart_2.
            store.SetInteger("Ethernet_10_Port", 1);
            Assert.False(store.HasActiveChanges);
            store.SetInteger("Ethernet_1_Port", 503);
            Assert.True(store.HasActiveChanges);

            // Begin with no scope makes every current value the baseline and puts every key in
            // scope.
            store.Begin();
            Assert.False(store.HasChanges);
            store.SetInteger("Ethernet_10_Port", 2);
            Assert.True(store.HasActiveChanges);
        }

        [Fact]
        public void RollbackRestoresAndAnnouncesEveryChangedKey()
        {
            var store = new DataStore();
            store.SetDouble("RollOffset", 1.5);
            store.SetText("Password", "old");
            store.Begin();
            store.SetDouble("RollOffset", -2);
            store.SetBool("GPSAiding", true);
            store.SetText("Password", "new");
            store.SetText("Password", "old");
            var seen = Watch(store);

            store.Rollback();

            // Password is absent because, set back to "old", it was no change; the final empty
            // name is the usual signal that all properties changed.
            Assert.Equal(new[] { "RollOffset", "GPSAiding", "HasChanges", "HasActiveChanges", "" }, seen);
            Assert.Equal(1.5, store.GetDouble("RollOffset", 0));
            // GPSAiding had no value before Begin, so the rollback leaves it unset and the default
            // is returned.
            Assert.False(store.GetBool("GPSAiding", false));
            Assert.False(store.HasChanges);
        }

        [Fact]
        public void RollbackAnnouncesEachKeyBeforeRestoringTheNext()
        {
            // A new Modbus output changes the channel's type, then enables it; while the type's
            // restore is announced the channel still reads enabled, so SensorModel can move it
            // out of the Modbus list before the enabled flag drops.
            var store = new DataStore();
            store.SetInteger("Ethernet_4_Type", 3);
            store.SetBool("Ethernet_4_Enabled", true);
            var enabledAtType = new List<bool>();
            store.PropertyChanged += (s, e) =>
            {
                // Enabled is read inside the Type notification, so the list shows its state at
                // that moment.
                if (e.PropertyName == "Ethernet_4_Type") enabledAtType.Add(store.GetBool("Ethernet_4_Enabled", false));
            };

            // With no Begin the baseline is the empty store, so both keys go back to unset.
            store.Rollback();

            Assert.Equal(new[] { true }, enabledAtType);
            Assert.False(store.GetBool("Ethernet_4_Enabled", false));
        }

        [Fact]
        public void RemoveDropsTheValueAsAChangeAndClearForgetsIt()
        {
            var store = new DataStore();
            store.SetText("NetworkIP", "10.0.0.2");
            store.Begin();
            var seen = Watch(store);

            store.Remove("NetworkIP");
            // Removing an already removed key raises nothing more.
            store.Remove("NetworkIP");

            Assert.Equal(new[] { "NetworkIP", "HasChanges", "HasActiveChanges" }, seen);
            Assert.Equal("", store.GetText("NetworkIP", ""));
            Assert.Equal(new[] { "NetworkIP" }, store.Changes(null));

            // Clear drops the change together with the earlier value, so the rollback after it
            // brings back nothing.
            store.Clear();
            Assert.False(store.HasChanges);
            store.Rollback();
            Assert.Equal("", store.GetText("NetworkIP", ""));
        }
    }
}
