/*
 * Carries one 3D collision notification about a discoverable collider and an image file, and
 * publishes it through the single DEImage3DColliderObserver instance. Callers use the nested
 * Sender methods, which build an event tagged Start, Stay or Exit and pass it to that observer's
 * SendMessage, so each current subscriber receives it synchronously.
 */
using UnityEngine;

namespace Event
{
    public class DEImage3DColliderEvent : DEEvent
    {
        public string DiscoverableColliderId;
        public Collider DiscoverableColliderRef;
        public DEImageColliderEventType ImageColliderEventType;
        public string ImageFilePath;
        
        /// <summary>
        /// The collider reference is optional and stays null when omitted, so subscribers cannot
        /// count on it being set.
        /// </summary>
        public DEImage3DColliderEvent(DEImageColliderEventType imageColliderEventType, string discoverableColliderId, string imageFilePath, Collider discoverableColliderRef = null)
        {
            DiscoverableColliderId = discoverableColliderId;
            ImageColliderEventType = imageColliderEventType;
            ImageFilePath = imageFilePath;
            DiscoverableColliderRef = discoverableColliderRef;
        }
        
        public static class Sender
        {
            /// <summary>
            /// Sender methods take the file path before the id, while the constructor takes the id
            /// before the path; the arguments are swapped on the way through, so keep that order
            /// when adding a sender.
            /// </summary>
            public static void SendStart3DCollision(string imageFilePath, string discoverableColliderId, Collider colliderRef = null)
            {
                DEImage3DColliderObserver.Instance.SendMessage(new DEImage3DColliderEvent(DEImageColliderEventType.Start, discoverableColliderId, imageFilePath, colliderRef));
            }
            
            public static void SendStay3DCollision(string imageFilePath, string discoverableColliderId, Collider colliderRef = null)
            {
                DEImage3DColliderObserver.Instance.SendMessage(new DEImage3DColliderEvent(DEImageColliderEventType.Stay, discoverableColliderId, imageFilePath, colliderRef));
            }
            
            public static void SendExit3DCollision(string imageFilePath, string discoverableColliderId, Collider colliderRef = null)
            {
                DEImage3DColliderObserver.Instance.SendMessage(new DEImage3DColliderEvent(DEImageColliderEventType.Exit, discoverableColliderId, imageFilePath, colliderRef));
            }
        }
    }
}
