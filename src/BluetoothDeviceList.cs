using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Device-picker screen that lets the user choose the hardware unit to connect to, with an option
/// to autoconnect.
/// </summary>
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
    }

    // Update is called once per frame
    void Update()
    {
    }
	
    public void show()
    {
        Debug.Log("BDL - Show() called!");
    }

    /// <summary>
    /// Static so the please-wait box can be hidden from anywhere without holding a reference to
    /// this list.
    /// </summary>
    public static void hideMessageBox()
    {
        _pleaseWaitMessage.Hide();
    }

}
