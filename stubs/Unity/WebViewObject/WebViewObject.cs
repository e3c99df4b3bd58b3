// Stand-in for the WebViewObject plugin: no web view here; LoadURL prints the address.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public void Init(Action<string> cb)
    {
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
    }

    public void SetVisibility(bool visibility)
    {
    }

    public void LoadURL(string url)
    {
        Console.WriteLine("WebView LoadURL: " + url);
    }
}
