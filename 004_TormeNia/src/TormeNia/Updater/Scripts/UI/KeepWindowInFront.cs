using UnityEngine;

namespace TormeNia.Updater.Scripts.UI
{
    public class KeepWindowInFront : MonoBehaviour
    {
        // Update is called once per frame
        void Update()
        {
            // Reasserted every frame so it stays drawn above siblings added later.
            transform.SetAsLastSibling();
        }
    }
}
