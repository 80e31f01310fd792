/*
 * On start, fetches the GUI manager and requests its Hub page set.
 */
using UnityEngine;

using pumpkin.display;

public class Hub : MonoBehaviour
{
    // Use this for initialization
        public void Start()
        {
            GUIManager.Instance.LoadScenePages(UIPages.Hub, string.Empty);
        }
}
