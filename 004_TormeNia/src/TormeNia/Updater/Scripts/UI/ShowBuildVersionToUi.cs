/*
 * Writes "v." plus Application.version into the sibling Text at start and every frame, in edit
 * mode as well as play mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TormeNia.Updater.Scripts.UI
{
    [ExecuteInEditMode]
    public class ShowBuildVersionToUi : MonoBehaviour
    {
        private void Start()
        {
            GetComponent<Text>().text = "v." + Application.version;
        }

        private void Update()
        {
            GetComponent<Text>().text = "v." + Application.version;
        }
    }
}
