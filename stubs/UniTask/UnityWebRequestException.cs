// Stand-in for UniTask's UnityWebRequestException: thrown by awaiting a web request that ended in an error.
using System;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public class UnityWebRequestException : Exception
    {
        public UnityWebRequest UnityWebRequest { get; }

        /// <summary>
        /// The message here is only the request's error. UniTask's exception also appends the
        /// response text when there is any.
        /// </summary>
        public UnityWebRequestException(UnityWebRequest unityWebRequest) : base(unityWebRequest.error)
        {
            UnityWebRequest = unityWebRequest;
        }
    }
}
