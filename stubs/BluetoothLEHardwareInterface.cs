// Stand-in for the BLE plugin and the hardware units it reaches, which can't be had here: it holds
// the units in range and answers at once. The "name" parameters carry a unit's address.
using System;
using System.Collections.Generic;

public class BluetoothLEHardwareInterface
{
    public class Unit
    {
        public string address, name;
        public Dictionary<string, string[]> services = new Dictionary<string, string[]>();  // service UUID: its characteristics
        public bool connected;
        public List<byte> received = new List<byte>();
        public Action<byte[]> notify;  // set while subscribed: plays the unit notifying these bytes
    }

    public static List<Unit> units = new List<Unit>();

    public static Unit find(string address) { return units.Find(u => u.address == address); }

    public static void Initialize(bool asCentral, bool asPeripheral, Action action, Action<string> errorAction) { action(); }

    public static void Log(string message) { Console.WriteLine(message); }

    public static void ScanForPeripheralsWithServices(string[] serviceUUIDs, Action<string, string> action)
    {
        foreach (Unit u in units) action(u.address, u.name);
    }

    /// <summary>
    /// Unlike the plugin, which reports the connection through connectAction and each service
    /// through serviceAction, this stub calls neither and only passes each characteristic to
    /// characteristicAction.
    /// </summary>
    public static void ConnectToPeripheral(string name, Action<string> connectAction, Action<string, string> serviceAction, Action<string, string, string> characteristicAction, Action<string> disconnectAction)
    {
        find(name).connected = true;
        foreach (KeyValuePair<string, string[]> service in find(name).services)
            foreach (string characteristic in service.Value)
                characteristicAction(name, service.Key, characteristic);
    }

    /// <summary>
    /// notificationAction is never called here, unlike the plugin, which calls it once the
    /// subscription is set up.
    /// </summary>
    public static void SubscribeCharacteristicWithDeviceAddress(string name, string service, string characteristic, Action<string> notificationAction, Action<string, string, byte[]> action)
    {
        find(name).notify = data => action(name, characteristic, data);
    }

    public static void UnSubscribeCharacteristic(string name, string service, string characteristic, Action<string> action)
    {
        find(name).notify = null;
    }

    public static void DisconnectPeripheral(string name, Action<string> action)
    {
        find(name).connected = false;
        action?.Invoke(name);
    }

    public static void WriteCharacteristic(string name, string service, string characteristic, byte[] data, int length, bool withResponse, Action<string> action)
    {
        if (!find(name).connected) return;
        find(name).received.AddRange(data[..length]);
        action?.Invoke(characteristic);
    }
}
