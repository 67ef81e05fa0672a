/*
 * Drives the device picker and manager end to end: each test builds a fresh scene, feeds it typed
 * lines, then checks the units' connection and received bytes, the picker's UI and the Persister
 * levels. The constructor resets the prefs file and level arrays, and start then clears the static
 * game objects and units.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static BluetoothManager;

// One class, so the tests, which share the scene, units, Persister and prefs, run one at a time.
public class JobsTest
{
    Scene scene;
    byte[] input = new byte[30];

    public JobsTest()
    {
        // File.Delete does nothing when the file is missing, so no test starts with this file left
        // by another.
        File.Delete("rememberedDevice.pref");
        Persister.instance.inputRTA.rtaData = input;
        Persister.instance.outputRTA.rtaData = new byte[30];
    }

    // Builds the scene, runs a frame of no time (the Start methods), then each typed line.
    void start(params string[] lines)
    {
        GameObject.all.Clear();
        BluetoothLEHardwareInterface.units.Clear();
        // Units keep this order, so unit(0) is AA:01, unit(1) the Speaker and unit(2) AA:02.
        scene = new Scene(new[] { "AA:01=RoboUnit", "BB:03=Speaker", "AA:02=RoboUnit" });
        GameObject.step(0f);
        // With no lines, one empty line still runs a second of frames.
        foreach (string line in lines.DefaultIfEmpty(""))
            scene.run(line);
    }

    static BluetoothLEHardwareInterface.Unit unit(int i) { return BluetoothLEHardwareInterface.units[i]; }

    [Fact]
    public void scanListsUnitsOfDeviceName()
    {
        start();
        Assert.Equal(new[] { "AA:01", "AA:02" }, BluetoothManager.instance.devicesAddresses);
    }

    [Fact]
    public void pickerListsUnitsShowsAndCancels()
    {
        start();
        Assert.Equal(new[] { "AA:01", "AA:02" }, scene.picker.DevicesList.options);
        Assert.Equal("2", scene.picker.DeviceCountText.text);
        scene.run("show");
        Assert.True(scene.picker.ContainerBox.activeSelf);
        scene.run("cancel");
        Assert.False(scene.picker.ContainerBox.activeSelf);
    }

    [Fact]
    public void okConnectsToPickedUnit()
    {
        // The picker lists only the two RoboUnit addresses, so index 1 is AA:02, which is unit(2).
        start("show", "pick 1");
        Assert.True(scene.manager.isConnected() && unit(2).connected && !unit(0).connected);
        Assert.False(scene.picker.ContainerBox.activeSelf);
        Assert.Single(GameObject.all, g => g.name == "MessageBox(Clone)" && !g.activeSelf);
    }

    [Fact]
    public void autoconnectsToRememberedUnitWhileToggleOn()
    {
        // The second start rebuilds the scene without picking, so unit(2) being connected comes
        // from the earlier pick.
        start("", "pick 1");
        start();
        Assert.True(unit(2).connected);
        start("auto off");
        Assert.False(unit(2).connected || scene.manager.isConnected());
    }

    [Fact]
    public void sendsFramedEscapedDataOnlyWhenConnected()
    {
        start("send 12 04", "pick 0");
        Persister.instance.txInProgress = true;
        scene.run("send 12 04");
        Assert.False(Persister.instance.txInProgress);
        scene.run("send 7D 13 E7");
        // Each frame starts with 0x12 and ends with 0x13, and 0x7D goes before any payload or
        // checksum byte equal to 0x12, 0x13 or 0x7D; the send made before connecting adds nothing.
        Assert.Equal(Convert.FromHexString("127D12040B13" + "127D7D7D13E77D7D13"), unit(0).received);
    }

    [Fact]
    public void receivedFramesSetRtaLevels()
    {
        // The second frame is split over two notifications; levels are the bytes between the
        // command and the checksum before 0x13, so input gets 5, 6, 7 and band 3 stays 0.
        start("", "pick 0", "unit AA:01 12 01 05 06 07 04 13 12 02 09", "unit AA:01 05 13");
        Assert.Equal(new byte[] { 5, 6, 7, 0 }, input.Take(4));
        Assert.Equal(9, Persister.instance.outputRTA.rtaData[0]);
    }

    [Fact]
    public void closeZeroesLevelsDisconnectsAndPickConnectsAgain()
    {
        start("", "pick 0", "unit AA:01 12 01 05 06 07 04 13", "close", "unit AA:01 12 01 05 06 07 04 13");
        Assert.Equal(new byte[30], input);
        Assert.False(unit(0).connected || scene.manager.isConnected());
        scene.run("pick 0");
        Assert.True(unit(0).connected && scene.manager.isConnected());
    }

    [Fact]
    public void escapedFrameSplitOverNotificationsIsTakenAndBadChecksumDropped()
    {
        // The escape 0x7D 0x12 spans two notifications and sets level 0x12; the last frame's
        // checksum differs from the earlier good one, so it is dropped.
        start("", "pick 0", "unit AA:01 12 01 7D", "unit AA:01 12 09 13", "unit AA:01 12 01 05 06 07 05 13");
        Assert.Equal(0x12, input[0]);
    }

    [Fact]
    public void connectsOnlyWhenServiceOffersSubscribeCharacteristic()
    {
        start();
        unit(0).services = new() { [FullUUID("FFE0")] = new[] { FullUUID("ffe2") }, [FullUUID("180f")] = new[] { FullUUID("ffe1") } };
        scene.run("pick 0");
        Assert.False(scene.manager.isConnected());
    }
}
