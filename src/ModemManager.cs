using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System;

/// <summary>
/// Fetches phone numbers and per-number call texts over HTTP. It shares one URL builder and one
/// request field, so overlapping calls overwrite each other's URL.
/// </summary>
public class ModemManager : MonoBehaviour
{
    private const int PHONENUMBER_COUNT = 10;
    private const string RECEIVE_URL = "https://stream.example:8082/phonetalk/api/receivebyphone?number=";
    private const string RECEIVE_URL_INCREMENT_FIELD = "&inc=";
    private const string RECEIVE_NUMBERS_URL = "https://stream.example:8082/phonetalk/api/receivephonenumbers?count=";

    [Serializable]
    public class ServerError { public int code; }

    /// <summary>
    /// Is manager working.
    /// </summary>
    public bool IsWorking;
    /// <summary>
    /// Error callback.
    /// </summary>
    private System.Action _errorCallback;
    /// <summary>
    /// Success with JSON callback.
    /// </summary>
    private System.Action<string> _successJSONCallback;
    /// <summary>
    /// Receive numbers callback.
    /// </summary>
    private System.Action<string> _receiveNumbersCallback;
    
    /// <summary>
    /// Current web request.
    /// </summary>
    private UnityWebRequest _webRequest;
    /// <summary>
    /// Current error.
    /// </summary>
    private ServerError _error;

    /// <summary>
    /// Iterators for phone talking lists.
    /// </summary>
    private Dictionary<int, int> _phoneIterators;
    /// <summary>
    /// Current URL string builder.
    /// </summary>
    private StringBuilder _builder;
    /// <summary>
    /// Current phone number string ver.
    /// </summary>
    private string _curNumber;
    /// <summary>
    /// Current phone number int ver.
    /// </summary>
    private int _curNumberInt;
    /// <summary>
    /// Current url.
    /// </summary>
    private string _curUrl;

    /// <summary>
    /// Wait when modem starts working.
    /// </summary>
    private WaitForSeconds _getPhonetalkWait;
    
    /// <summary>
    /// Init.
    /// </summary>
    public void Init(System.Action onError, System.Action<string> onSuccess, System.Action<string> onReceiveNumbers)
    {
        _errorCallback = onError;
        _successJSONCallback = onSuccess;
        _receiveNumbersCallback = onReceiveNumbers;

        _phoneIterators = new Dictionary<int, int>();
        _builder = new StringBuilder(100);

        _getPhonetalkWait = new WaitForSeconds(2f);
    }

    /// <summary>
    /// Get phone numbers.
    /// </summary>
    public void GetPhoneNumbers()
    {
        // The URL is built before the coroutine starts; the coroutine reads _curUrl when it runs.
        _builder.Remove(0, _builder.Length);
        _builder.Append(RECEIVE_NUMBERS_URL); _builder.Append(PHONENUMBER_COUNT);
        _curUrl = _builder.ToString();

        StartCoroutine(_onReceivePhoneNumbers());
    }
    /// <summary>
    /// On receive phone numbers.
    /// </summary>
    /// <returns></returns>
    private IEnumerator _onReceivePhoneNumbers()
    {
        _webRequest = UnityWebRequest.Get(_curUrl);

        yield return _webRequest.SendWebRequest();

        if (_webRequest.isNetworkError || _webRequest.isHttpError)
        {
            Debug.Log(_webRequest.error);
            // On failure the numbers callback receives null instead of text.
            _receiveNumbersCallback(null);
        }
        else
        {
            Debug.Log("Phone numbers download complete: " + _webRequest.downloadHandler.text);
            _receiveNumbersCallback(_webRequest.downloadHandler.text);
        }
    }


    /// <summary>
    /// Phonetalk.
    /// </summary>
    public void GetPhonetalk(string phoneNumber)
    {
        _curNumber = phoneNumber;
        // Throws FormatException if the number is not a plain integer, before any request starts.
        _curNumberInt = int.Parse(phoneNumber);
        if (!_phoneIterators.ContainsKey(_curNumberInt))
            _phoneIterators.Add(_curNumberInt, 0);

        _builder.Remove(0, _builder.Length);
        _builder.Append(RECEIVE_URL); _builder.Append(_curNumber);
        // The inc field sends how many texts for this number have already been received, starting
        // at 0.
        _builder.Append(RECEIVE_URL_INCREMENT_FIELD); _builder.Append(_phoneIterators[_curNumberInt]);
        _curUrl = _builder.ToString();

        AudioManager.instance.PlaySFX(SFX.MODEM_CONNECT, 0f, 0f);
        StartCoroutine(_onReceivePhonetalk());
    }
    /// <summary>
    /// On receive phonetalk.
    /// </summary>
    /// <returns></returns>
    private IEnumerator _onReceivePhonetalk()
    {
        // Waits 2 seconds after the connect sound before sending.
        yield return _getPhonetalkWait;

        _webRequest = UnityWebRequest.Get(_curUrl);

        yield return _webRequest.SendWebRequest();

        if (_webRequest.isNetworkError || _webRequest.isHttpError)
        {
            Debug.Log(_webRequest.error);
            _errorCallback();
        }
        else
        {
            Debug.Log("Phonetalk download complete: " + _webRequest.downloadHandler.text);
            // The counter advances only on success, so a failed request is retried with the same
            // inc.
            _phoneIterators[_curNumberInt]++;
            _successJSONCallback(_webRequest.downloadHandler.text);
        }
    }
}
