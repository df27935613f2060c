using TMPro;
using UnityEngine;

namespace AutoUpdater
{
    public class PatchNoteUIPrefab : MonoBehaviour
    {
        public TMP_Text TextHeader;
        public TMP_Text TextPublished;
        public TMP_Text TextPatchNotes;

        /// <summary>
        /// Shows this filled copy; the template it was made from stays hidden.
        /// </summary>
        public void init()
        {
            gameObject.SetActive(true);
        }
    }
}
