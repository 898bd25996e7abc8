using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Pritaza.Auth.Selderio
{
/// <summary>
/// Client of the sign-in server. Each call posts a form with app_id and its own fields to BaseUrl
/// plus its path, and calls back on the main thread with the JSON answer; when no answer came
/// (connection refused, server down) the result's status is "network error".
/// </summary>
public class API
{
    /// <summary>
    /// The sign-in server the calls go to.
    /// </summary>
    public static string BaseUrl = "http://localhost:5080/";

    public const string NetworkError = "network error";

    private readonly string appId;

    [Serializable]
    public class NullResult
    {
        public string status;
    }

    [Serializable]
    public class OtpRequestResult : NullResult
    {
        public string requestId;
    }

    [Serializable]
    public class LoginTokenResult : NullResult
    {
        public string accessToken;
        /// <summary>
        /// The token's lifetime in seconds.
        /// </summary>
        public long expiresIn;
    }

    public API(string appId)
    {
        this.appId = appId;
    }

    public void LoginWithOtp(string email, Action<OtpRequestResult> callback)
    {
        Post("login/otp", callback, "email", email);
    }

    public void LoginWithOtpConfirm(string requestId, string otp, Action<LoginTokenResult> callback)
    {
        Post("login/otp/confirm", callback, "requestId", requestId, "otp", otp);
    }

    public void LoginWithPassword(string email, string password, Action<LoginTokenResult> callback)
    {
        Post("login/password", callback, "email", email, "password", password);
    }

    public void Register(string email, Action<OtpRequestResult> callback)
    {
        Post("register", callback, "email", email);
    }

    public void RegisterConfirm(string requestId, string otp, string password, Action<NullResult> callback)
    {
        Post("register/confirm", callback, "requestId", requestId, "otp", otp, "password", password);
    }

    public void ResetPasswordWithOtp(string email, Action<OtpRequestResult> callback)
    {
        Post("reset", callback, "email", email);
    }

    public void ResetPasswordWithOtpConfirm(string requestId, string otp, string password, Action<NullResult> callback)
    {
        Post("reset/confirm", callback, "requestId", requestId, "otp", otp, "password", password);
    }

    /// <summary>
    /// fields holds name, value pairs; a null value is sent empty.
    /// </summary>
    private void Post<T>(string path, Action<T> callback, params string[] fields) where T : NullResult, new()
    {
        WWWForm form = new WWWForm();
        form.AddField("app_id", appId);
        for (int i = 0; i + 1 < fields.Length; i += 2)
        {
            form.AddField(fields[i], fields[i + 1] ?? string.Empty);
        }
        UnityWebRequest request = UnityWebRequest.Post(BaseUrl + path, form);
        request.SendWebRequest().completed += (AsyncOperation operation) =>
        {
            string answer = request.downloadHandler.text;
            bool answered = request.result != UnityWebRequest.Result.ConnectionError && !string.IsNullOrEmpty(answer);
            T result = answered ? JsonUtility.FromJson<T>(answer) : new T { status = NetworkError };
            request.Dispose();
            callback(result);
        };
    }
}
}
