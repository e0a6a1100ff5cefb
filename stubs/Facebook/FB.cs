// Stand-in for the Facebook SDK's sign-in (Facebook.Unity.FB): the Facebook account signed in on this device is a setting (Account), the login dialog and the Graph "/me" query answer from it a frame later, and without an account the dialog is cancelled.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public class AccessToken
    {
        public string TokenString { get; set; }

        public string UserId { get; set; }
    }

    public interface ILoginResult
    {
        AccessToken AccessToken { get; }

        bool Cancelled { get; }

        string Error { get; }
    }

    public interface IGraphResult
    {
        string RawResult { get; }

        string Error { get; }
    }

    public static class FB
    {
        /// <summary>
        /// A Facebook account: its id, its name and the URL of its picture (may be empty).
        /// </summary>
        public class User
        {
            public string Id;
            public string Name;
            public string PictureUrl;
        }

        private class Result : ILoginResult, IGraphResult
        {
            public AccessToken AccessToken { get; set; }
            public bool Cancelled { get; set; }
            public string Error { get; set; }
            public string RawResult { get; set; }
        }

        private class Dispatcher : MonoBehaviour
        {
            public readonly Queue<Action> Pending = new Queue<Action>();

            void Update()
            {
                while (Pending.Count > 0)
                    Pending.Dequeue()();
            }
        }

        private static Dispatcher s_dispatcher;
        private static AccessToken s_token;

        /// <summary>
        /// The account that the login dialog signs in; null when the device has none.
        /// </summary>
        public static User Account { get; set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            Later(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null)
                    onInitComplete();
            });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Later(() =>
            {
                var result = new Result();
                if (Account == null)
                {
                    result.Cancelled = true;
                }
                else
                {
                    s_token = new AccessToken { TokenString = Guid.NewGuid().ToString("N"), UserId = Account.Id };
                    result.AccessToken = s_token;
                }
                callback(result);
            });
        }

        /// <summary>
        /// Answers "me" (with or without a field list) for the signed-in account.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Later(() =>
            {
                var result = new Result();
                string path = query.Split('?')[0].Trim('/');
                if (s_token == null || Account == null || s_token.UserId != Account.Id)
                    result.Error = "An active access token must be used to query information about the current user.";
                else if (path != "me" || method != HttpMethod.GET)
                    result.Error = "Unsupported request: " + method + " " + query;
                else
                    result.RawResult = new JObject
                    {
                        ["id"] = Account.Id,
                        ["name"] = Account.Name,
                        ["picture"] = new JObject { ["data"] = new JObject { ["url"] = Account.PictureUrl ?? string.Empty } }
                    }.ToString();
                callback(result);
            });
        }

        private static void Later(Action action)
        {
            if (s_dispatcher == null)
            {
                var go = new GameObject("Facebook Dispatcher");
                s_dispatcher = go.AddComponent<Dispatcher>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            s_dispatcher.Pending.Enqueue(action);
        }
    }
}
