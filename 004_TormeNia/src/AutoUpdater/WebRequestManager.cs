/*
 * Fetches the patch notes once, when the component starts. A coroutine GETs PatchNotesUrl and, on
 * success, parses the JSON into a ResponseRoot and passes it to OnGotPatchNotes listeners. On
 * failure it only logs the error and raises nothing, so listeners get no call at all.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace AutoUpdater
{
    public class WebRequestManager : MonoSingleton<WebRequestManager>
    {
        public string PatchNotesUrl = string.Empty;

        public event Action<ResponseRoot> OnGotPatchNotes;

        private void Start()
        {
            StartCoroutine(GetPatchNotes());
        }

        private IEnumerator GetPatchNotes()
        {
            using UnityWebRequest request = UnityWebRequest.Get(PatchNotesUrl);
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to get patch notes: " + request.error);
                yield break;
            }

            OnGotPatchNotes?.Invoke(JsonUtility.FromJson<ResponseRoot>(request.downloadHandler.text));
        }
    }
}
