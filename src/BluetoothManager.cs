/*
 * Scans for BLE peripherals with a given name, connects to the one picked by index, subscribes to
 * one characteristic, and frames data in both directions. Update is a one-shot timer: SetState
 * stores a state and delay, and when the delay runs out the matching hardware call is made once.
 * Connection callbacks chain the states Connect, then Subscribe, and closing runs Unsubscribe,
 * then Disconnect. Frames are a start byte, escaped payload, escaped average checksum and an end
 * byte. processRxData rebuilds frames across notification chunks before passing them to
 * CommManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BluetoothManager : MonoBehaviour
{
	/// <summary>
	/// Only grows: scan results are appended, and duplicates are skipped.
	/// </summary>
	private List<String> _devicesAddresses = new List<string>();
    
	public String DeviceName;
	public String ServiceUUID;
	public String SubscribeCharacteristic;
    public String WriteCharacteristic;

    private static BluetoothManager _instance;
    
    /// <summary>
    /// Framing bytes; a payload or checksum byte equal to any of them is sent after escByte.
    /// </summary>
    enum commScapeChars
    {
        startByte = 0x12,
        endByte = 0x13,
        escByte = 0x7D
    }

    List<byte> dataToTransmitList = new List<byte>();

    public static BluetoothManager instance
    {
        get
        {
            return _instance;
        }
    }

    public List<String> devicesAddresses
    {
        get
        {
            return _devicesAddresses;
        }
    }

    void Awake()
    {
        // Static access point used by BluetoothDeviceList; the last instance to wake replaces any
        // earlier one.
        _instance = this;
    }

	private bool _isConnected;
    private string _deviceAddress;
    
    private bool _rxInProgress;
    private bool _previousWasESC;
    private bool _rxSuccessful;
    private int _rxDataIndex;
    /// <summary>
    /// Counts bytes of the current frame including the trailing checksum byte; -1 until a start
    /// byte is seen.
    /// </summary>
    private int _rxDataLength = -1;
    private List<byte> _rxBluetooth;


    /// <summary>
    /// Runs from StartProcess before plugin initialisation, clearing connection and receive-parser
    /// state.
    /// </summary>
    void Reset()
    {
		_isConnected = false;

        _deviceAddress = null;

		_rxBluetooth = new List<byte>();

        _rxInProgress = false;
        _previousWasESC = false;
        _rxSuccessful = false;
        _rxDataIndex = 0;
        _rxDataLength = -1;
    }

    enum States
    {
        None,
        Scan,
        ScanRSSI,
        Connect,
        Subscribe,
        Unsubscribe,
        Disconnect
    }

    private States _state;
    private float _timeout;

    void SetState(States newState, float timeout)
    {
        _state = newState;
        _timeout = timeout;
    }

    void StartProcess()
    {
        Reset();
        
        // The scan is only scheduled from the success callback, so nothing runs in Update until
        // initialisation has finished.
        BluetoothLEHardwareInterface.Initialize(true, false, () =>
        {

            SetState(States.Scan, 0.1f);

        }, (error) =>
        {
            BluetoothLEHardwareInterface.Log("Error during initialize: " + error);
        });
    }

    // Use this for initialization
    void Start()
	{
        StartProcess();
	}
	
	// Update is called once per frame
	void Update()
	{
        // A timeout of zero or less means idle; the state acts only on the frame the countdown
        // crosses zero, e.g. 0.1 s becomes about six frames at 60 fps.
        if (_timeout <= 0f)
            return;
        _timeout -= Time.deltaTime;
        if (_timeout > 0f)
            return;

        switch (_state) {
            case States.Scan:
                // Started once; names other than DeviceName are ignored, and the list keeps
                // filling from this callback afterwards.
                BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(null, (address, name) =>
                {
                    if (name == DeviceName && !_devicesAddresses.Contains(address))
                        _devicesAddresses.Add(address);
                });
                break;
            case States.Connect:
                BluetoothLEHardwareInterface.ConnectToPeripheral(_deviceAddress, null, null, (address, serviceUUID, characteristicUUID) =>
                {
                    // Per discovered characteristic; only the configured service and subscribe
                    // characteristic together mark the link connected and schedule the
                    // subscription.
                    if (IsEqual(serviceUUID, ServiceUUID) && IsEqual(characteristicUUID, SubscribeCharacteristic)) {
                        _isConnected = true;
                        SetState(States.Subscribe, 0.1f);
                    }
                }, null);
                break;
            case States.Subscribe:
                BluetoothLEHardwareInterface.SubscribeCharacteristicWithDeviceAddress(_deviceAddress, ServiceUUID, SubscribeCharacteristic, null, (address, characteristicUUID, bytes) => processRxData(bytes));
                // The wait box opened by okClicked closes here, once the subscribe call has been
                // issued.
                BluetoothDeviceList.hideMessageBox();
                break;
            case States.Unsubscribe:
                BluetoothLEHardwareInterface.UnSubscribeCharacteristic(_deviceAddress, ServiceUUID, SubscribeCharacteristic, null);
                SetState(States.Disconnect, 0.1f);
                break;
            case States.Disconnect:
                BluetoothLEHardwareInterface.DisconnectPeripheral(_deviceAddress, null);
                // No new state is set, so the manager stays idle after disconnecting.
                _deviceAddress = null;
                break;
        }
    }

	public bool isConnected()
	{
		return _isConnected;
    }

    public static string FullUUID(string uuid)
    {
        // Expands a four-character short UUID into the standard Bluetooth base UUID, e.g. "180D"
        // becomes "0000180D-0000-1000-8000-00805f9b34fb".
        return "0000" + uuid + "-0000-1000-8000-00805f9b34fb";
    }

    bool IsEqual(string uuid1, string uuid2)
    {
        if (uuid1.Length == 4)
            uuid1 = FullUUID(uuid1);
        if (uuid2.Length == 4)
            uuid2 = FullUUID(uuid2);

        // Upper-casing both sides makes the match case-insensitive, so short and full forms of
        // either case compare equal.
        return (uuid1.ToUpper().CompareTo(uuid2.ToUpper()) == 0);
    }
	
    void processRxData(byte[] bytesToRead)
    {
        // Bytes are processed here
        // CommManager just gets processed packet

        foreach (byte b in bytesToRead)
        {
            // Inside a frame with no pending escape: escByte flags the next byte as literal data,
            // endByte completes the frame, and anything else is payload.
            if ( (_rxInProgress == true) && (_previousWasESC == false) ) {
                if (b == (byte) commScapeChars.escByte) {
                    _previousWasESC = true;
                } else if (b == (byte) commScapeChars.endByte){
                    _rxInProgress = false;
                    _rxSuccessful = true;
                } else {
                    _rxBluetooth.Add(b);
                    _rxDataIndex++;
                    _rxDataLength++;
                    _previousWasESC = false;
                }
            } else if ((_rxInProgress == true) && (_previousWasESC == true)) {
                _rxBluetooth.Add(b);
                _rxDataIndex++;
                _rxDataLength++;
                _previousWasESC = false;
            } else {
                // Outside a frame every byte but startByte is dropped; a new start byte restarts
                // the buffer.
                if (b == (byte) commScapeChars.startByte){
                    _rxInProgress = true;
                    _previousWasESC = false;

                    _rxDataIndex = 0;
                    _rxDataLength = 0;
                    _rxBluetooth.Clear();
                }
            }

            if (_rxSuccessful) {
            
                int i = 0, checkSum = 0;
                // Averages all bytes except the last, using integer division; for data 10, 20, 31
                // and checksum 20, the sum 61 divided by 3 gives 20, which matches.
                for (i = 0; i < _rxDataLength - 1; i++) {
                    checkSum += _rxBluetooth[i];
                }
                if (_rxDataLength > 1) {
                    checkSum = checkSum / (_rxDataLength - 1);
                } else {    // Protection against checksum calculation when data is zero
                    checkSum = 0;
                }
                // An empty frame with length 0 is rejected here rather than indexing the buffer.
                if (_rxDataLength > 0 && checkSum == _rxBluetooth[_rxDataLength - 1]) {
                    CommManager.processCmd(_rxDataLength, _rxBluetooth);
                } else {
                    BluetoothLEHardwareInterface.Log("Bluetooth manager >> Wrong checksum.");
                }
                // Reset per frame so the next completed frame is checked again; bytes after the
                // end byte in the same chunk keep being parsed.
                _rxSuccessful = false;
            }
        }

    }

    public void sendDataToHardware(byte[] data)
    {
        if (_isConnected) {
            Debug.Log("BluetoothManager::sendDataToHardware() called!");

            dataToTransmitList.Clear();

            // The checksum is built from the raw, unescaped bytes, matching how processRxData
            // recomputes it after unescaping.
            dataToTransmitList.Add( (byte) commScapeChars.startByte);
        
            int checkSum = 0, length = 0;
            length = data.Length;
            for (int i = 0; i < length; i++) {
                if ( (data[i] == (byte) commScapeChars.startByte) ||
                        (data[i] == (byte) commScapeChars.endByte) ||
                        (data[i] == (byte) commScapeChars.escByte)
                    ) {
                    dataToTransmitList.Add( (byte) commScapeChars.escByte);
                    dataToTransmitList.Add(data[i]);
                    checkSum += data[i];
                } else {
                    dataToTransmitList.Add(data[i]);
                    checkSum += data[i];
                }
            }
            // Integer average of the payload bytes; for 10, 20, 31 this is 61 / 3 = 20, so the
            // frame is start, 10, 20, 31, 20, end.
            if (data.Length != 0) {
                checkSum = checkSum / length;
            } else {
                checkSum = 0;
            }

            // The checksum gets the same escaping as data so the receiver does not take it as a
            // framing byte.
            if  (
                    (checkSum == (byte) commScapeChars.startByte) ||
                    (checkSum == (byte) commScapeChars.endByte) ||
                    (checkSum == (byte) commScapeChars.escByte)
                ) {
                dataToTransmitList.Add( (byte) commScapeChars.escByte);
                dataToTransmitList.Add( (byte) checkSum);
            } else {
                dataToTransmitList.Add( (byte) checkSum);
            }
        
            dataToTransmitList.Add( (byte) commScapeChars.endByte);
           
            // Sent only while _isConnected; otherwise the call is logged and dropped.
            BluetoothLEHardwareInterface.WriteCharacteristic(_deviceAddress, ServiceUUID, WriteCharacteristic, dataToTransmitList.ToArray(), dataToTransmitList.Count, true, (characteristicUUID) =>
            {
                Debug.Log("BluetoothManager::sendDataToHardware(): sendDataToHardware(): Write Succeeded!");
                // The txInProgress flag on Persister is cleared only from this success callback.
                Persister.instance.txInProgress = false;		// Indicate that write operation has been completed
		
		    });
        } else {
            Debug.Log("BluetoothManager::sendDataToHardware(): ERROR!!! sendDataToHardware() skipped!");
        }
    }

    public void closeHWConnection()
    {
        
        // Clear rta data first before closing hw connection to avoid retriggering of dialog box
        for (int i = 0; i < 30; i++)
        {
            // Both loops zero the first 30 entries before the link state changes.
            Persister.instance.inputRTA.rtaData[i] = 0;
        }
        for (int i = 0; i < 30; i++)
        {
            Persister.instance.outputRTA.rtaData[i] = 0;
        }
        
        // Disconnect follows on its own 0.1 s after unsubscribing, via the Unsubscribe case in
        // Update.
        SetState(States.Unsubscribe, 0.1f);
        _isConnected = false;
    }

	public void connectToPeripheral(int index) {
        // The index must be valid for devicesAddresses; BluetoothDeviceList passes the dropdown
        // value, which follows the same order.
        _deviceAddress = _devicesAddresses[index];
        SetState(States.Connect, 0.1f);
    }

}
