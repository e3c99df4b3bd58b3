/*
 * Runs a one-off web request on a temporary GameObject and passes either the response text or the
 * error string to the matching callback.
 */
using System;
using System.Collections;
using UnityEngine;

public class WWWHelper : MonoBehaviour {
    private Action<string> callback;
    private Action<string> errorCallback;

    public static void Request(string url, Action<string> callback, Action<string> errorCallback) {
        var obj = new GameObject("WWWHelper");
        var self = obj.AddComponent<WWWHelper>();
        self.callback = callback;
        self.errorCallback = errorCallback;
        self.StartCoroutine(self.WWWCall(url));
    }

    private IEnumerator WWWCall(string url) {
        using var www = new WWW(url);
        yield return www;
        // A non-empty error string selects errorCallback. After either callback, the helper
        // destroys its own GameObject.
        if (!string.IsNullOrEmpty(www.error)) errorCallback(www.error);
        else callback(www.text);
        Destroy(gameObject);
    }
}
