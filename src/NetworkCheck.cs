/*
 * Tells whether the device reports a carrier or local network route.
 */
using UnityEngine;

namespace ObroVik
{
    public class NetworkCheck : MonoBehaviour
    {
        public bool HasInternetConnection()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
