using System.Collections.Generic;
using UnityEngine;

public class CommManager
{
    /// <summary>
    /// data is a frame's payload followed by its checksum byte; length counts both. The first byte
    /// is the command: 0x01 carries the input RTA levels and 0x02 the output ones, in band order.
    /// </summary>
    public static void processCmd(int length, List<byte> data)
    {
        byte[] rtaData;
        if (data[0] == 0x01) {
            rtaData = Persister.instance.inputRTA.rtaData;
        } else if (data[0] == 0x02) {
            rtaData = Persister.instance.outputRTA.rtaData;
        } else {
            Debug.Log("CommManager::processCmd(): unknown command " + data[0]);
            return;
        }
        for (int i = 1; i < length - 1 && i <= rtaData.Length; i++) {
            rtaData[i - 1] = data[i];
        }
    }
}
