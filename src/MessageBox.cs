using UnityEngine;

/// <summary>
/// A box of text shown over the screen, such as the please-wait box while connecting.
/// </summary>
public class MessageBox : MonoBehaviour
{
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
