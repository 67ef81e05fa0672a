/*
 * Deactivates its own game object when Hide is called.
 */
using UnityEngine;

public class MessageBox : MonoBehaviour
{
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
