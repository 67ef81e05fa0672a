/*
 * Shows a dropdown of Bluetooth device addresses taken from BluetoothManager and starts a
 * connection when the user confirms, or on its own when a remembered address shows up with
 * autoconnect on. The dropdown is rebuilt in Update only when the address count changes. The
 * confirmed address is saved in PlayerPrefs so later sessions can pick it again. A static wait box
 * is created on confirm and stays up until BluetoothManager calls hideMessageBox after it
 * subscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class BluetoothDeviceList : MonoBehaviour
{
	public Dropdown DevicesList;
	public Button OkButton;
	public Button CancelButton;
	public Text DeviceCountText;
	public GameObject ContainerBox;

    public Toggle AutoconnectToggle;

    public MessageBox messageBoxPrefab;

	private bool _autoconnect = true;

    private static MessageBox _pleaseWaitMessage;

    int _prevDevicesCount;
    string _rememberedDevice;

    // Use this for initialization
    void Start()
    {
        OkButton.onClick.AddListener(okClicked);
        CancelButton.onClick.AddListener(() => ContainerBox.SetActive(false));
        AutoconnectToggle.isOn = _autoconnect;
        AutoconnectToggle.onValueChanged.AddListener((isOn) => _autoconnect = isOn);
        // With no saved key the default is null, so the Contains check in Update cannot match
        // until a device has been confirmed once.
        _rememberedDevice = PlayerPrefs.GetString("rememberedDevice", null);
        ContainerBox.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        var addresses = BluetoothManager.instance.devicesAddresses;
        // Only the count is compared, so the dropdown is rebuilt only when the scan adds an
        // address; same-length changes would go unnoticed.
        if (addresses.Count != _prevDevicesCount) {
            _prevDevicesCount = addresses.Count;
            DevicesList.ClearOptions();
            DevicesList.AddOptions(addresses);
            DeviceCountText.text = addresses.Count.ToString();
            // Autoconnect selects the remembered entry first, so okClicked reads the right index
            // from the dropdown.
            if (_autoconnect && addresses.Contains(_rememberedDevice)) {
                DevicesList.value = addresses.IndexOf(_rememberedDevice);
                okClicked();
            }
        }
    }
	
    public void show()
    {
        Debug.Log("BDL - Show() called!");
        ContainerBox.SetActive(true);
    }

    void okClicked()
    {
        _pleaseWaitMessage = Instantiate(messageBoxPrefab);
        // Dropdown options are added in devicesAddresses order, so the dropdown index is also the
        // list index.
        _rememberedDevice = BluetoothManager.instance.devicesAddresses[DevicesList.value];
        PlayerPrefs.SetString("rememberedDevice", _rememberedDevice);
        ContainerBox.SetActive(false);
        BluetoothManager.instance.connectToPeripheral(DevicesList.value);
    }

    public static void hideMessageBox()
    {
        // Relies on okClicked having created the box; before any confirm this field is still null.
        _pleaseWaitMessage.Hide();
    }

}
