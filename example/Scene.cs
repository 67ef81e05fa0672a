// The start: Unity isn't here, so this plays the engine's part (the scene, the frames) and the
// user's taps, read as typed lines.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static BluetoothManager;

public class Scene
{
    public BluetoothManager manager;
    public BluetoothDeviceList picker;

    // Builds the scene and puts in range the units given as ADDRESS=NAME.
    public Scene(string[] units)
    {
        // Each entry is split at '=' into address and name, so an entry without '=' throws at
        // unit[1]; every unit offers service ffe0 with characteristics ffe1 and ffe2, the same
        // ones set on the manager below.
        foreach (string[] unit in units.Select(u => u.Split('=')))
            BluetoothLEHardwareInterface.units.Add(new BluetoothLEHardwareInterface.Unit { address = unit[0], name = unit[1],
                services = { [FullUUID("ffe0")] = new[] { FullUUID("ffe1"), FullUUID("ffe2") } } });
        manager = new GameObject("BluetoothManager").AddComponent<BluetoothManager>();
        manager.DeviceName = "RoboUnit";
        manager.ServiceUUID = "FFE0";
        manager.SubscribeCharacteristic = "FFE1";
        manager.WriteCharacteristic = "FFE2";
        picker = new GameObject("BluetoothDeviceList").AddComponent<BluetoothDeviceList>();
        picker.DevicesList = new Dropdown();
        picker.OkButton = new Button();
        picker.CancelButton = new Button();
        picker.DeviceCountText = new Text();
        picker.ContainerBox = new GameObject("ContainerBox");
        picker.AutoconnectToggle = new Toggle();
        picker.messageBoxPrefab = new GameObject("MessageBox").AddComponent<MessageBox>();
        picker.messageBoxPrefab.gameObject.SetActive(false);    // a prefab is not in the scene
    }

    // Does what a typed line asks, then runs a second of frames.
    public void run(string line)
    {
        // Empty words from repeated spaces are dropped; an empty line leaves no words, so no case
        // matches and only frames run.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Parses the words from index from on as hex bytes, e.g. "send 12 04" gives {0x12, 0x04};
        // a word that is not hex throws.
        Func<int, byte[]> bytes = from => words.Skip(from).Select(h => Convert.ToByte(h, 16)).ToArray();
        switch (words.FirstOrDefault()) {
            case "show": picker.show(); break;
            // Sets the dropdown index before clicking OK, so the click acts on the picked entry.
            case "pick": picker.DevicesList.value = int.Parse(words[1]); picker.OkButton.onClick.Invoke(); break;
            case "cancel": picker.CancelButton.onClick.Invoke(); break;
            case "auto": picker.AutoconnectToggle.isOn = words[1] == "on"; break;
            case "send": manager.sendDataToHardware(bytes(1)); break;
            // Delivers the bytes as if received from the unit with that address; if nothing has
            // subscribed, notify is null and the bytes are dropped.
            case "unit": BluetoothLEHardwareInterface.find(words[1]).notify?.Invoke(bytes(2)); break;
            case "close": manager.closeHWConnection(); break;
        }
        // Twenty steps of 0.05 s make one second of frames.
        for (int i = 0; i < 20; i++) GameObject.step(0.05f);
    }

    public string screen()
    {
        // The message box counts as shown only while an active clone of it exists.
        string text = "picker " + (picker.ContainerBox.activeSelf ? "open: " : "closed: ") + string.Join(" ", picker.DevicesList.options.Select((o, i) => i + "=" + o))
            + " (count " + picker.DeviceCountText.text + ")\nplease wait shown: " + GameObject.all.Any(g => g.activeSelf && g.name == "MessageBox(Clone)")
            + "\nisConnected: " + manager.isConnected();
        foreach (BluetoothLEHardwareInterface.Unit u in BluetoothLEHardwareInterface.units)
            text += "\nunit " + u.address + " " + u.name + (u.connected ? " connected" : "") + ", received: " + Convert.ToHexString(u.received.ToArray());
        return text + "\ninput RTA: " + string.Join(" ", Persister.instance.inputRTA.rtaData) + "\noutput RTA: " + string.Join(" ", Persister.instance.outputRTA.rtaData);
    }

    public static void Main(string[] args)
    {
        Scene scene = new Scene(args);
        // Starts with an empty line so the state is printed after a first second of frames, and
        // stops when input ends and ReadLine returns null.
        for (string line = ""; line != null; line = Console.ReadLine()) {
            scene.run(line);
            Console.WriteLine(scene.screen());
        }
    }
}
